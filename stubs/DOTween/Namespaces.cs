// Empty stand-ins of outside libraries whose namespaces the scripts import but whose members are never
// called (a namespace only exists in another assembly through a type in it).
namespace Vectrosity { internal static class Imported { } }
namespace Klak.Ndi { internal static class Imported { } }
namespace DarkTonic.MasterAudio { internal static class Imported { } }
