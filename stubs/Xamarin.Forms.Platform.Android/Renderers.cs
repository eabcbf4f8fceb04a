// Stands in for Xamarin.Forms.Platform.Android's renderer base: [ExportRenderer], the renderer
// interface, ViewRenderer (an Android view group holding the native control of one element) with
// its ElementChanged arguments and focus handling, and Platform, which creates the renderer
// registered for an element with a context and keeps it on the element.
using System;
using Android.Content;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
		{
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public interface IVisualElementRenderer : IRegisterable
	{
		AView View { get; }
		void SetElement(VisualElement element);
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public abstract class ViewRenderer<TView, TNativeView> : AViewGroup, IVisualElementRenderer where TView : View where TNativeView : AView
	{
		protected ViewRenderer(Context context) : base(context)
		{
		}

		[Obsolete("Use the constructor that takes a Context.")]
		protected ViewRenderer() : this(Forms.Context)
		{
		}

		public TView Element { get; private set; }
		public TNativeView Control { get; private set; }

		AView IVisualElementRenderer.View => this;

		public void SetElement(VisualElement element)
		{
			var oldElement = Element;
			if (oldElement != null)
				oldElement.FocusChangeRequested -= OnFocusChangeRequested;
			Element = (TView)element;
			Element.FocusChangeRequested += OnFocusChangeRequested;
			OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
		}

		/// <summary>The control fills the renderer.</summary>
		protected void SetNativeControl(TNativeView control)
		{
			Control = control;
			AddView(control, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));
		}

		/// <summary>Focus() and Unfocus() on the element: the native control takes or drops the focus.</summary>
		protected virtual void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
		{
			SetFocused(e.Focus);
			e.Result = true;
		}

		/// <summary>Tells the element that the native control got or lost the focus (IsFocused, Focused/Unfocused).</summary>
		protected void SetFocused(bool focused) => ((IElementController)Element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);
	}

	public abstract class ViewRenderer : ViewRenderer<View, AView>
	{
		protected ViewRenderer(Context context) : base(context)
		{
		}
	}

	public static class Platform
	{
		public static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

		public static IVisualElementRenderer GetRenderer(VisualElement bindable) => (IVisualElementRenderer)bindable.GetValue(RendererProperty);

		public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value) => bindable.SetValue(RendererProperty, value);

		/// <summary>
		/// The renderer registered for the element's type (or its nearest base type), made with the
		/// context and given the element; null when no renderer is registered.
		/// </summary>
		public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
		{
			var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context);
			if (renderer == null)
				return null;
			renderer.SetElement(element);
			SetRenderer(element, renderer);
			return renderer;
		}
	}
}
