using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DaltaRa.Behaviors
{
    /// <summary>
    /// Makes a view act as a button: a tap plays the chosen animation, then runs Command.
    /// </summary>
    public class ViewTappedButtonBehavior : Behavior<View>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ViewTappedButtonBehavior));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public AnimationType AnimationType { get; set; }

        private View view;
        private readonly TapGestureRecognizer tap = new TapGestureRecognizer();

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            view = bindable;
            tap.Tapped += OnTapped;
            bindable.GestureRecognizers.Add(tap);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            bindable.GestureRecognizers.Remove(tap);
            tap.Tapped -= OnTapped;
            view = null;
            base.OnDetachingFrom(bindable);
        }

        private async void OnTapped(object sender, EventArgs e)
        {
            await Animate();
            if (Command != null && Command.CanExecute(null))
                Command.Execute(null);
        }

        private async Task Animate()
        {
            switch (AnimationType)
            {
                case AnimationType.Fade:
                    await view.FadeTo(0.3, 100);
                    await view.FadeTo(1, 100);
                    break;
                case AnimationType.FlipHorizontal:
                    await view.RotateYTo(180, 150);
                    await view.RotateYTo(0, 150);
                    break;
                case AnimationType.FlipVertical:
                    await view.RotateXTo(180, 150);
                    await view.RotateXTo(0, 150);
                    break;
                case AnimationType.Rotate:
                    await view.RotateTo(360, 200);
                    view.Rotation = 0;
                    break;
                case AnimationType.Scale:
                    await view.ScaleTo(0.8, 100);
                    await view.ScaleTo(1, 100);
                    break;
                case AnimationType.Shake:
                    await view.TranslateTo(-10, 0, 50);
                    await view.TranslateTo(10, 0, 50);
                    await view.TranslateTo(0, 0, 50);
                    break;
            }
        }
    }
}
