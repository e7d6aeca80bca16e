// Stand-in for the Stimulsoft.Base namespaces that the client names: StiLocalization.Load does nothing
// (the stand-in has no texts to translate); Licenses, Forms and Drawing are only named in usings.
namespace Stimulsoft.Base.Localization
{
    public static class StiLocalization
    {
        public static void Load(string fileName) { }
    }
}

namespace Stimulsoft.Base.Licenses { internal static class NamespaceAnchor { } }
namespace Stimulsoft.Base.Forms { internal static class NamespaceAnchor { } }
namespace Stimulsoft.Base.Drawing { internal static class NamespaceAnchor { } }
