/*
 * A MAUI content view that rebuilds its whole content as a stack of templated item views whenever
 * ItemsSource changes. Each item gets a fresh view created from ItemTemplate, with the item as its
 * binding context.
 */
using System.Collections;
using Microsoft.Maui.Controls;

namespace zentaLio.Models.View
{
    public class RepeatView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                nameof(ItemsSource),
                typeof(IEnumerable),
                typeof(RepeatView),
                propertyChanged: OnItemsSourcePropertyChanged);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(
                nameof(ItemTemplate),
                typeof(DataTemplate),
                typeof(RepeatView));

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        private static void OnItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is RepeatView repeatView)
            {
                repeatView.UpdateItems();
            }
        }

        /// <summary>
        /// Only an ItemsSource change calls this, so ItemTemplate must be set before ItemsSource;
        /// changing items inside the same collection triggers nothing, and with either value null
        /// the current content is left as is.
        /// </summary>
        private void UpdateItems()
        {
            if (ItemTemplate == null || ItemsSource == null)
                return;

            var stackLayout = new StackLayout();

            foreach (var item in ItemsSource)
            {
                // Templates whose root is not a VerticalStackLayout are skipped silently, so such
                // items produce no view.
                if (ItemTemplate.CreateContent() is VerticalStackLayout itemView)
                {
                    itemView.BindingContext = item;
                    stackLayout.Children.Add(itemView);
                }
            }

            Content = stackLayout;
        }
    }
}
