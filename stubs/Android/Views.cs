// Stands in for Mono.Android's Android.Views, Android.Widget, Android.Util, Android.Graphics and Android.Webkit: views that hold what the app sets; a canvas records what is drawn on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        /// <summary>
        /// Height is set directly in this stub, where on Android it is read-only and comes from
        /// layout.
        /// </summary>
        public int Height { get; set; }

        public event EventHandler Click;

        // A plain view records itself on the canvas.
        public virtual void Draw(Canvas canvas) => canvas.Drawn.Add(this);

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public T FindViewById<T>(int id) where T : View => Find(id) as T;

        internal virtual View Find(int id) => Id == id ? this : null;
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        public void AddView(View child) => children.Add(child);

        public override void Draw(Canvas canvas) => DispatchDraw(canvas);

        protected virtual void DispatchDraw(Canvas canvas)
        {
            foreach (var child in children)
                child.Draw(canvas);
        }

        internal override View Find(int id)
        {
            foreach (var child in children)
                if (child.Find(id) is View found)
                    return found;
            return base.Find(id);
        }
    }

    // Builds the views of Resources/layout/<name>.xml next to the app's assembly.
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        readonly Context context;

        internal LayoutInflater(Context context)
        {
            this.context = context;
        }

        public View Inflate(int resource, ViewGroup root)
        {
            var file = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Resources.Table.Assembly.Location), "Resources", "layout", context.Resources.GetResourceEntryName(resource) + ".xml");
            var view = Build(XElement.Load(file));
            root?.AddView(view);
            return root ?? view;
        }

        View Build(XElement element)
        {
            var type = typeof(View).Assembly.GetType("Android.Widget." + element.Name.LocalName) ?? typeof(ViewGroup);
            var view = (View)Activator.CreateInstance(type, context);
            if ((string)element.Attribute(android + "id") is string id)
                view.Id = Resources.GetId("Id", id.Substring(id.IndexOf('/') + 1));
            if (view is TextView text)
                text.Text = (string)element.Attribute(android + "text");
            if ((string)element.Attribute(android + "src") is string src)
                ((ImageView)view).SetImageResource(Resources.GetId("Drawable", src.Substring(src.IndexOf('/') + 1)));
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Build(child));
            return view;
        }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }
        /// <summary>
        /// The size is kept as given, in TextSizeUnit, where Android's TextSize always returns
        /// pixels after converting the unit.
        /// </summary>
        public float TextSize { get; private set; }
        public ComplexUnitType TextSizeUnit { get; private set; }

        public void SetTextSize(ComplexUnitType unit, float size)
        {
            TextSizeUnit = unit;
            TextSize = size;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        // The drawable's id; Resources.GetResourceEntryName gives its name.
        public int ResourceId { get; private set; }

        public void SetImageResource(int resId) => ResourceId = resId;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }
}

namespace Android.Graphics
{
    public readonly record struct Color(byte R, byte G, byte B, byte A);

    // Keeps what is drawn on it, in order.
    public class Canvas : Java.Lang.Object
    {
        public List<object> Drawn { get; } = new List<object>();

        public void DrawPaint(Paint paint) => Drawn.Add(paint);
    }

    public class Paint : Java.Lang.Object
    {
        public bool Dither { get; set; }

        public Shader Shader { get; private set; }

        public Shader SetShader(Shader shader) => Shader = shader;
    }

    public class Shader : Java.Lang.Object
    {
        public sealed class TileMode
        {
            public static TileMode Clamp { get; } = new TileMode();
        }
    }

    public class LinearGradient : Shader
    {
        /// <summary>
        /// The tile mode is not kept, where Android's gradient uses it to fill the area beyond the
        /// line's ends.
        /// </summary>
        public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile)
        {
            Line = (x0, y0, x1, y1);
            Colors = (color0, color1);
        }

        public (float X0, float Y0, float X1, float Y1) Line { get; }
        public (Color, Color) Colors { get; }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }
}

namespace Android.Webkit
{
    public class WebView : Android.Views.ViewGroup
    {
        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();
    }

    // Android's defaults.
    public class WebSettings : Java.Lang.Object
    {
        bool supportZoom = true;

        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; } = true;

        public bool SupportZoom() => supportZoom;

        public void SetSupportZoom(bool support) => supportZoom = support;
    }
}
