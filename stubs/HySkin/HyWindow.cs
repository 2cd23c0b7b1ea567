// Stand-in for the HySkin skin library, an outside library that no registry serves.
// It only gives the program's windows their base class; the skin's look is not rebuilt.
namespace HySkin
{
    public class HyWindow : System.Windows.Window
    {
    }
}
