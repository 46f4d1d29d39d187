using System;

namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// Marks a request with its route, whether it needs the bearer token, and the response type
    /// the reply is read into.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ApiCallAttribute : Attribute
    {
        public ApiCallAttribute(bool mustAuthenticate, string path, Type returnType)
        {
            MustAuthenticate = mustAuthenticate;
            Path = path;
            ReturnType = returnType;
        }

        public bool MustAuthenticate { get; }
        public string Path { get; }
        public Type ReturnType { get; }
    }
}
