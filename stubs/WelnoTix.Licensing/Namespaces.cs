// Stand-in for the licence library's client namespaces (WelnoTix.Licensing.Client, .Client.Configuration), which the
// front ends import; the client types themselves stand in WelnoTix.Licensing.
namespace WelnoTix.Licensing.Client { internal static class NamespaceMarker { } }
namespace WelnoTix.Licensing.Client.Configuration { internal static class NamespaceMarker { } }
