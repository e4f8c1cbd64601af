// Stand-in for Microsoft.WindowsAzure.MobileServices.VersionAttribute (Azure Mobile Apps client):
// marks the property holding a row's version. Only the typed table API reads it, which nothing
// here calls, so it is a plain marker.
using System;

namespace Microsoft.WindowsAzure.MobileServices
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class VersionAttribute : Attribute
    {
    }
}
