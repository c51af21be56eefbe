using System;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Logs the exception and tells the member about it, as ExceptionHelper.TryHandleAsync.
        /// </summary>
        public static Task TryHandleAsync(this Exception exception)
        {
            return ExceptionHelper.TryHandleAsync(exception);
        }
    }
}
