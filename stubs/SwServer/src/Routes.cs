// Stand-in for the business server and its file server: the one table of its routes.
using System;
using System.Collections.Generic;

namespace SwServer
{
    /// <summary>
    /// Request path (case-insensitive, without the query) → handler. Each handler sets its answer on
    /// context.Response; the server sends it when the handler returns. Add further routes here.
    /// </summary>
    public static class Routes
    {
        public static readonly Dictionary<string, Action<HttpContext>> All =
            new Dictionary<string, Action<HttpContext>>(StringComparer.OrdinalIgnoreCase)
            {
                // file server: upload (fn=1001) and resume offset (fn=1004), used by 009 and 020
                { "/upload/uploadApi", UploadRoute.Handle },
            };
    }
}
