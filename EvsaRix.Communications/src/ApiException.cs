/*
 * Wraps an HTTP response in an exception that exposes the response's status code and lists the
 * exception's Data values as error strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace EvsaRix.Communications
{
    public class ApiException : Exception
    {
        public HttpResponseMessage Response { get; set; }

        public ApiException(HttpResponseMessage response)
        {
            this.Response = response;
        }

        public HttpStatusCode StatusCode
        {
            get
            {
                // Reads straight from Response, so it depends on the constructor having been given
                // a response.
                return Response.StatusCode;
            }
        }

        public IEnumerable<string> Errors
        {
            get
            {
                // Cast requires every Data value to be a string; ToList copies the values at call
                // time.
                return Data.Values.Cast<string>().ToList();
            }
        }
    }
}
