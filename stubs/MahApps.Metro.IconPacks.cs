// SUSTITUTO (stand-in) de MahApps.Metro.IconPacks, que NuGet no sirve: el control del icono con su
// Kind, sin dibujo.
using System.Windows.Controls;

namespace MahApps.Metro.IconPacks
{
    public enum PackIconMaterialDesignKind { None }

    public class PackIconMaterialDesign : Control
    {
        public PackIconMaterialDesignKind Kind { get; set; }
    }
}
