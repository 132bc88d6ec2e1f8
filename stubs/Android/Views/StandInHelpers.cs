// Stands in for nothing on Android: small helpers of the stand-in's views (attribute sets, drawables of resource ids).
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;

namespace AndroidStandIn
{
    static partial class StandInAttributes
    {
        /// <summary>An attribute set of a layout element: its name and its attributes by local name.</summary>
        internal static XmlAttributeSet Create(string elementName, List<KeyValuePair<string, string>> attributes)
        {
            return new XmlAttributeSet(elementName, attributes);
        }
    }

    static partial class StandInDrawables
    {
        /// <summary>The drawable of a resource id through the context's resources (null if it has none).</summary>
        internal static Drawable FromResource(Context context, int id)
        {
            if (id == 0 || context == null)
            {
                return null;
            }
            try
            {
                return context.Resources?.GetDrawable(id);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
