// Stand-in for the libraries src imports (using) but never uses: empty namespaces, one placeholder each.
namespace SimpleJSON { internal static class NamespacePlaceholder {} }
namespace com.ootii.Messages { internal static class NamespacePlaceholder {} }
namespace OC.MH { internal static class NamespacePlaceholder {} }
namespace CCL.Types { internal static class NamespacePlaceholder {} }
namespace GameSparks.RT { internal static class NamespacePlaceholder {} }
namespace GameSparks.Api.Messages { internal static class NamespacePlaceholder {} }
namespace Opencoding.Console { internal static class NamespacePlaceholder {} }
namespace Opencoding.CommandHandlers { internal static class NamespacePlaceholder {} }
