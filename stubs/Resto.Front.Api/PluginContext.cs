// Заглушка (stand-in) API плагинов iikoFront: самой программы iikoFront здесь нет.
// Хост (пример или тест) заполняет Operations так, как это сделал бы iikoFront, и создаёт плагин.
using System;

namespace Resto.Front.Api
{
    /// <summary>
    /// Контекст, который iikoFront передаёт плагинам
    /// </summary>
    public static class PluginContext
    {
        /// <summary>
        /// Операции iikoFront
        /// </summary>
        public static IOperationService Operations { get; set; }

        /// <summary>
        /// Журнал iikoFront: пишет уровень и сообщение в стандартный вывод
        /// </summary>
        public static class Log
        {
            public static void Info(string message) => Write("INFO", message);

            public static void Warn(string message) => Write("WARN", message);

            public static void Error(string message) => Write("ERROR", message);

            public static void Error(string message, Exception exception) => Write("ERROR", $"{message} {exception}");

            private static void Write(string level, string message) => Console.WriteLine($"[iikoFront] {level} {message}");
        }
    }

    /// <summary>
    /// Плагин, который создаёт iikoFront
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>
    /// Модуль лицензии плагина; лицензию проверяет iikoFront до создания плагина
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Exceptions
{
    /// <summary>
    /// Неизвестный PIN или отсутствующие учётные данные
    /// </summary>
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message)
        {
        }
    }
}
