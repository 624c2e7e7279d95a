using System.Windows.Controls;
using System.Windows.Media;

namespace Common.UI.Controls
{
    /// <summary>
    /// Holds one child. While IsSnapshot is true the child is drawn from a cached bitmap, so a
    /// panel that is sliding or fading is not laid out and rendered again on every frame.
    /// </summary>
    public class RenderSnapshotElement : Decorator
    {
        public bool IsSnapshot
        {
            get { return this.CacheMode != null; }
            set { this.CacheMode = value ? new BitmapCache() : null; }
        }
    }
}
