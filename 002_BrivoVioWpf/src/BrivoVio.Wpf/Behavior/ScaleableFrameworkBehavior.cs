/*
 * Attaches a ScaleableAdorner with 25-pixel handles to the element and turns each corner drag into
 * a call to ScaleChangedCommand, passing the ScaleDragEventArgs. The adorner sits in the element's
 * adorner layer only while IsEnabled is true. isAdornerAdded records whether it is currently
 * there, so each state change adds or removes it once. A layer may not exist before the element is
 * in a visual tree, so the state is applied at attach, again on Loaded, and on each IsEnabled
 * change.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace BrivoVio.Wpf.Behavior
{
    public class ScaleableFrameworkBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Every change goes through EnabledFlagChanged, so toggling IsEnabled shows or hides the
        /// handles immediately once the element has an adorner layer.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(
            nameof(IsEnabled),
            typeof(bool),
            typeof(ScaleableFrameworkBehavior),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, EnabledFlagChanged));

        public static readonly DependencyProperty ScaleChangedCommandProperty = DependencyProperty.Register(
            nameof(ScaleChangedCommand),
            typeof(ICommand),
            typeof(ScaleableFrameworkBehavior),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// アドーナー
        /// </summary>
        private ScaleableAdorner adorner;

        /// <summary>
        /// Mirrors whether the adorner is in the layer; UpdateAdornerState compares it with the
        /// requested state to avoid adding the adorner twice.
        /// </summary>
        private bool isAdornerAdded;

        /// <summary>
        /// スケール制御が作動するのか
        /// </summary>
        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// スケール変更が発生する時に発行するコマンド
        /// </summary>
        public ICommand ScaleChangedCommand
        {
            get => (ICommand)GetValue(ScaleChangedCommandProperty);
            set => SetValue(ScaleChangedCommandProperty, value);
        }

        private static void EnabledFlagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so it first recovers the behavior instance whose property
            // changed.
            if (d is not ScaleableFrameworkBehavior target)
            {
                return;
            }

            target.UpdateAdornerState((bool)e.NewValue);
        }

        /// <summary>
        /// アタッチされた時
        /// </summary>
        protected override void OnAttached()
        {
            // The adorner is created at attach even when disabled, so later enabling only needs to
            // add it to the layer.
            adorner = new ScaleableAdorner(AssociatedObject, 25);
            adorner.ScaleChanged += Adorner_ScaleChanged;

            // This can do nothing when no adorner layer exists yet; the Loaded handler below
            // repeats the call.
            UpdateAdornerState(IsEnabled);

            AssociatedObject.Loaded += AssociatedObject_Loaded;
            base.OnAttached();
        }

        /// <summary>
        /// スケールが変更された時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">スケール変更イベント</param>
        private void Adorner_ScaleChanged(object sender, ScaleDragEventArgs e)
        {
            // CanExecute is asked with null while Execute receives the event args, so a command
            // must not base CanExecute on its parameter.
            if (ScaleChangedCommand != null && ScaleChangedCommand.CanExecute(null))
            {
                ScaleChangedCommand.Execute(e);
            }
        }

        /// <summary>
        /// Loaded may fire again when the element is re-added to a tree; isAdornerAdded keeps such
        /// repeats from adding a second copy.
        /// </summary>
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // 初回ロードさせるだけ
            UpdateAdornerState(IsEnabled);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= AssociatedObject_Loaded;

            if (adorner is not null)
            {
                adorner.ScaleChanged -= Adorner_ScaleChanged;
            }

            AdornerLayer.GetAdornerLayer(AssociatedObject).Remove(adorner);

            base.OnDetaching();
        }

        private void UpdateAdornerState(bool newValue)
        {
            // IsEnabled can change before the behavior is attached, when AssociatedObject is still
            // null; OnAttached applies the value later.
            if (AssociatedObject == null)
            {
                // 作成されていない
                return;
            }

            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(AssociatedObject);

            // No layer yet, or already in the requested state, so nothing is done: for example,
            // IsEnabled becomes true while the adorner is already added.
            if (adornerLayer is null || isAdornerAdded == newValue)
            {
                // 何もしない
                return;
            }

            // 現在の状態と異なるので追加する
            if (newValue)
            {
                adornerLayer.Add(adorner);
                isAdornerAdded = true;
            }
            else
            {
                adornerLayer.Remove(adorner);
                isAdornerAdded = false;
            }
        }
    }
}
