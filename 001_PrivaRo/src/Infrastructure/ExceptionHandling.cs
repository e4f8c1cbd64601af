/*
 * Reports an exception to the backend error table as a record with source "Mobile", carrying its
 * message and stack trace.
 */
using PrivaRo.Abstractions;
using PrivaRo.Helpers;
using PrivaRo.Models;
using System;
using System.Net.Http;

namespace PrivaRo.Infrastructure
{
    public static class ExceptionHandling
    {

        public async static void HandleException(this Exception ex)
        {
            try
            {
                var cloudService = ServiceLocator.Get<ICloudService>();
                var error = new Error();
                error.Source = "Mobile";
                error.Message = ex.Message;
                error.StackTrace = ex.StackTrace;
                // A failure while reporting is swallowed, and because this is async void the
                // caller continues at once.
                await cloudService.InvokeApiAsync("/tables/error", error, HttpMethod.Post);
            }
            catch(Exception)
            {

            }
        }
        
    }
}
