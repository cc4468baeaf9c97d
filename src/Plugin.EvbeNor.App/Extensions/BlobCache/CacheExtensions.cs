/*
 * Wraps an Akavache blob cache so that other code can store, read and remove per-order values
 * synchronously, keyed by an order id. Each per-order method builds the same composite key from
 * the caller's key and the order id, so values written by CacheInsert are found by CacheGet and
 * removed by CacheClear only when both arguments match. Reads block on the cache's observable.
 * Failures are logged and swallowed, so callers never see an exception and get a default value on
 * failed reads. CacheClearAll and CacheClearOldData act on the whole cache rather than on one
 * order.
 */
using Akavache;
using JetBrains.Annotations;
using Serilog;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace Plugin.EvbeNor.App.Extensions.Order
{
    /// <summary>
    /// Методы расширения для кэша заказа
    /// </summary>
    [PublicAPI]
    public static class OrderBlobCacheExtensions
    {
        /// <summary>
        /// Сохранить данные в кэше по ключу заказа
        /// </summary>
        /// <typeparam name="T">Тип данных</typeparam>
        /// <param name="orderId">Id заказа</param>
        /// <param name="key">Ключ</param>
        /// <param name="data">Объект для записи</param>
        /// <param name="cache">Экземпляр кэша</param>
        public static void CacheInsert<T>(
            this Guid orderId,
            [NotNull] object key,
            [NotNull] T data,
            [NotNull] IBlobCache cache)
        {
            // The key is the caller's key text, a hyphen and the order id, for example
            // "ParentOrderId-" followed by the Guid. All per-order methods must build it the same
            // way.
            var cacheKey = $"{key}-{orderId}";
            var sw = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                cache.InsertObject(cacheKey, data);
                // The logged elapsed time is measured from the stopwatch start through the
                // InsertObject call.
                Log.Information("По ключу {CacheKey} было записано значение {Data} | Затраченное время: {Sw} сек.", cacheKey, data.ToString(), sw.Elapsed.TotalSeconds);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "При записи в локальный кэш по ключу {CacheKey} произошла ошибка: {ErrorMessage}", cacheKey, ex.Message);
            }
        }

        /// <summary>
        /// Получить данные из кэша по ключу заказа
        /// </summary>
        /// <typeparam name="T">Тип данных</typeparam>
        /// <param name="orderId">Id заказа</param>
        /// <param name="key">Ключ</param>
        /// <param name="cache">Экземпляр кэша</param>
        /// <param name="timeout">Максимальное время ожидания получения данных в секундах</param>
        /// <returns></returns>
        [CanBeNull]
        public static T CacheGet<T>(
            this Guid orderId,
            [NotNull] object key,
            [NotNull] IBlobCache cache,
            int? timeout = null)
        {
            var cacheKey = $"{key}-{orderId}";

            try
            {
                // Stays default if neither branch assigns it, so an absent value comes back as
                // null for reference or nullable types.
                T data = default;

                if (timeout is not null)
                {
                    // With timeout = 2, the read fails after 2 seconds with a TimeoutException.
                    // The general catch below logs it and returns default.
                    data = cache.GetObject<T>(cacheKey).Timeout(TimeSpan.FromSeconds(timeout.Value)).Wait();
                }

                else
                {
                    // Without a timeout, Wait blocks the calling thread until the cache answers.
                    data = cache.GetObject<T>(cacheKey).Wait();
                }

                return data;
            }
            catch (KeyNotFoundException)
            {
                // A missing key is an expected case, so it returns default without logging.
                return default;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "При получении данных из локального кэша по ключу {CacheKey} произошла ошибка: {ErrorMessage}", cacheKey, ex.Message);
                return default;
            }
        }

        /// <summary>
        /// Очистить данные из кэша для заказа
        /// </summary>
        /// <param name="orderId">Id заказа</param>
        /// <param name="key">Ключ</param>
        /// <param name="cache">Экземпляр кэша</param>
        public static void CacheClear(
            this Guid orderId,
            [NotNull] object key,
            [NotNull] IBlobCache cache)
        {
            var cacheKey = $"{key}-{orderId}";
            var sw = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                // Removes only the entry for this one composite key.
                cache.Invalidate(cacheKey);
                Log.Information("По ключу {CacheKey} было удалено значение | Затраченное время: {Sw} сек.", cacheKey, sw.Elapsed.TotalSeconds);
            }
            catch (KeyNotFoundException)
            {
                // ignored
            }
            catch (Exception ex)
            {
                Log.Error(ex, "При удалении данных из локального кэша по ключу {CacheKey} произошла ошибка: {ErrorMessage}", cacheKey, ex.Message);
            }
        }

        /// <summary>
        /// Полностью очистить кэш
        /// </summary>
        /// <param name="cache">Экземпляр кэша</param>
        public static void CacheClearAll([NotNull] this IBlobCache cache)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                // Removes every entry, including those written for other orders.
                cache.InvalidateAll();
                Log.Information("Локальный кэш был польностью отчищен | Затраченное время: {Sw} сек.", sw.Elapsed.TotalSeconds);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "При полной отчистке локального кэша произошла ошибка: {ErrorMessage}", ex.Message);
            }
        }

        /// <summary>
        /// Очистить срок ключи созданные ранее указанного в параметре staleThreshold периода времени
        /// </summary>
        /// <param name="cache">Экземпляр кэша</param>
        /// <param name="staleThreshold">Временной промежуток с конкретного момента на основе которого происходит отчистка</param>
        public static void CacheClearOldData([NotNull] this IBlobCache cache, TimeSpan staleThreshold)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            // For example, with a threshold of 24 hours at 12:00, entries created before 12:00 the
            // previous day are removed.
            var sinceTime = DateTimeOffset.Now.Subtract(staleThreshold);

            try
            {
                // Reads the key list once. Entries added after this point are not examined.
                var keys = cache.GetAllKeys().Wait();
                var deleted = 0;

                foreach (var key in keys)
                {
                    var created = cache.GetObjectCreatedAt<DateTimeOffset?>(key).Wait();
                    // Entries with no known creation time are kept. So are entries created at or
                    // after the cutoff.
                    if (created is null || created >= sinceTime)
                    {
                        continue;
                    }

                    // Invalidates the entry immediately, one key at a time, and counts it for the
                    // summary log.
                    cache.Invalidate(key);
                    deleted++;
                }

                Log.Information(
                    "Было удалено {KeysCount} ключей, созданных ранее чем {Hours} часов назад | Затраченное время: {Sw} сек.",
                    deleted,
                    staleThreshold.TotalHours,
                    sw.Elapsed.TotalSeconds);
            }
            catch (Exception ex)
            {
                // Any failure stops the loop and skips the summary log. Entries invalidated before
                // the failure stay removed.
                Log.Error(ex, "При удалении данных из локального кэша по временному промежутку произошла ошибка: {ErrorMessage}", ex.Message);
            }
        }
    }
}
