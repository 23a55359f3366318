/*
 * Holds an error body: a message, an exception message and a list of validation messages for each
 * key.
 */
using System.Collections.Generic;

namespace SolriVex.DocumentManagement.Client.Http.Errors
{
    public class ServiceError
    {
        public string Message { get; set; }
        public string ExceptionMessage { get; set; }
        public Dictionary<string, List<string>> ModelState { get; set; }
    }
}
