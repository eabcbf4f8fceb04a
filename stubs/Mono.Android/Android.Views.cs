// Stands in for Mono.Android's Android.Views, Android.Widget and Android.Graphics.Drawables: the
// native views renderers create (views, view groups and their layout parameters, the text field
// of the pickers) and the drawables they style them with.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;

namespace Android.Views
{
	[System.Flags]
	public enum GravityFlags
	{
		Center = 17,
	}

	public class View
	{
		public View(Context context) => Context = context;

		public Context Context { get; }
		public Drawable Background { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }

		public void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left;
			PaddingTop = top;
			PaddingRight = right;
			PaddingBottom = bottom;
		}
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public int ChildCount => children.Count;

		public View GetChildAt(int index) => children[index];

		public void AddView(View child, LayoutParams layoutParams)
		{
			child.LayoutParameters = layoutParams;
			children.Add(child);
		}

		public class LayoutParams
		{
			public const int MatchParent = -1;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; }
			public int Height { get; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			/// <summary>Copies the source's width and height, with no margins.</summary>
			public MarginLayoutParams(LayoutParams source) : base(source.Width, source.Height)
			{
			}

			public int LeftMargin { get; private set; }
			public int TopMargin { get; private set; }
			public int RightMargin { get; private set; }
			public int BottomMargin { get; private set; }

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}
	}
}

namespace Android.Widget
{
	public class TextView : Views.View
	{
		public TextView(Context context) : base(context)
		{
		}

		public Views.GravityFlags Gravity { get; set; }
	}

	/// <summary>The text field of a picker; it comes with the platform's underline background.</summary>
	public class EditText : TextView
	{
		public EditText(Context context) : base(context) => Background = new Drawable();
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable
	{
	}

	public class GradientDrawable : Drawable
	{
		public float CornerRadius { get; private set; }

		public void SetCornerRadius(float radius) => CornerRadius = radius;
	}
}
