// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop), which is not served: the attached
// properties IsDragSource, IsDropTarget and DropHandler on an ItemsControl (a ListView). A drag
// starts from the source list's selected items; on DragOver and Drop the drop information is built
// and handed to the DropHandler, which decides the effect and does the drop.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        private const string DataFormat = "GongSolutions.Wpf.DragDrop";
        private static Point dragStartPosition;
        private static DragInfo pendingDrag;
        private static DragInfo keptSelection;

        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, IsDragSource_Changed));

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, IsDropTarget_Changed));

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement element) { return (bool)element.GetValue(IsDragSourceProperty); }
        public static void SetIsDragSource(UIElement element, bool value) { element.SetValue(IsDragSourceProperty, value); }
        public static bool GetIsDropTarget(UIElement element) { return (bool)element.GetValue(IsDropTargetProperty); }
        public static void SetIsDropTarget(UIElement element, bool value) { element.SetValue(IsDropTargetProperty, value); }
        public static IDropTarget GetDropHandler(UIElement element) { return (IDropTarget)element.GetValue(DropHandlerProperty); }
        public static void SetDropHandler(UIElement element, IDropTarget value) { element.SetValue(DropHandlerProperty, value); }

        private static void IsDragSource_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only an ItemsControl set to true is hooked, and setting the property back to false
            // leaves the mouse handlers attached, whereas gong works on any UIElement and unhooks
            // its handlers when the flag is cleared.
            if (d is ItemsControl source && (bool)e.NewValue)
            {
                source.PreviewMouseLeftButtonDown += Source_PreviewMouseLeftButtonDown;
                source.PreviewMouseMove += Source_PreviewMouseMove;
                source.PreviewMouseLeftButtonUp += Source_PreviewMouseLeftButtonUp;
            }
        }

        private static void IsDropTarget_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ItemsControl target && (bool)e.NewValue)
            {
                target.AllowDrop = true;
                target.DragEnter += (s, a) => HandleDrag(target, a, (h, i) => h.DragEnter(i));
                target.DragOver += (s, a) => HandleDrag(target, a, (h, i) => h.DragOver(i));
                target.DragLeave += (s, a) => HandleDrag(target, a, (h, i) => h.DragLeave(i));
                // As gong does, the handler's DragOver sets the effects before its Drop.
                target.Drop += (s, a) => HandleDrag(target, a, (h, i) => { h.DragOver(i); h.Drop(i); });
            }
        }

        private static void Source_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ItemsControl source = (ItemsControl)sender;
            pendingDrag = null;
            keptSelection = null;

            object item = ItemUnder(source, e.OriginalSource as DependencyObject);
            if (item == null)
            {
                return;
            }

            dragStartPosition = e.GetPosition(source);
            pendingDrag = new DragInfo
            {
                VisualSource = source,
                SourceCollection = source.ItemsSource ?? source.Items,
                Data = item,
            };

            // A press without Ctrl or Shift on a row of a multiple selection keeps the selection (the
            // ListBoxItem would narrow it to the row), so that all the selected rows can be dragged.
            if (source is ListBox listBox && listBox.SelectedItems.Count > 1 && listBox.SelectedItems.Contains(item) &&
                (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == 0)
            {
                keptSelection = pendingDrag;
                e.Handled = true;
            }
        }

        // If no drag followed a press that kept the selection, the row pressed is selected now.
        private static void Source_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBox listBox && keptSelection != null && keptSelection == pendingDrag && keptSelection.VisualSource == listBox)
            {
                listBox.SelectedItem = keptSelection.Data;
            }
            keptSelection = null;
        }

        private static void Source_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            ItemsControl source = (ItemsControl)sender;
            if (pendingDrag == null || pendingDrag.VisualSource != source || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Vector moved = e.GetPosition(source) - dragStartPosition;
            if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            DragInfo dragInfo = pendingDrag;
            pendingDrag = null;

            if (source is ListBox listBox && listBox.SelectedItems.Count > 1 && listBox.SelectedItems.Contains(dragInfo.Data))
            {
                dragInfo.Data = listBox.Items.Cast<object>().Where(listBox.SelectedItems.Contains).ToList();
            }

            // This stub has no DragHandler attached property and no drag adorner: the dragged data
            // is always the pressed item or the selected items, and both Copy and Move are always
            // offered.
            System.Windows.DragDrop.DoDragDrop(source, new DataObject(DataFormat, dragInfo), DragDropEffects.Copy | DragDropEffects.Move);
        }

        private static void HandleDrag(ItemsControl target, DragEventArgs e, System.Action<IDropTarget, IDropInfo> call)
        {
            IDropTarget handler = GetDropHandler(target);
            DragInfo dragInfo = e.Data.GetData(DataFormat) as DragInfo;

            // With no DropHandler set, this stub refuses the drop, unlike gong, which falls back
            // to its default drop handler to insert or move the items.
            if (handler == null || dragInfo == null)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            DropInfo dropInfo = BuildDropInfo(target, e, dragInfo);
            call(handler, dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        // Where the drop would land: the item under the mouse, before or after it (or at its centre),
        // as an index into the shown items and into the unfiltered list behind them.
        private static DropInfo BuildDropInfo(ItemsControl target, DragEventArgs e, DragInfo dragInfo)
        {
            IEnumerable targetCollection = target.ItemsSource ?? target.Items;
            DropInfo dropInfo = new DropInfo
            {
                Data = dragInfo.Data,
                DragInfo = dragInfo,
                VisualTarget = target,
                TargetCollection = targetCollection,
                KeyStates = e.KeyStates,
                Effects = DragDropEffects.None,
                InsertIndex = target.Items.Count,
                InsertPosition = RelativeInsertPosition.AfterTargetItem,
            };

            DependencyObject hit = target.InputHitTest(e.GetPosition(target)) as DependencyObject;
            FrameworkElement container = hit == null ? null : target.ContainerFromElement(hit) as FrameworkElement;

            object item = null;
            if (container != null)
            {
                item = target.ItemContainerGenerator.ItemFromContainer(container);
                dropInfo.VisualTargetItem = container;

                double y = e.GetPosition(container).Y;
                double height = container.ActualHeight;
                int index = target.Items.IndexOf(item);

                // Only the vertical position is tested, so in a horizontally laid out list Before
                // and After still come from Y, whereas gong uses X for horizontal panels.
                if (y < height / 2)
                {
                    dropInfo.InsertPosition = RelativeInsertPosition.BeforeTargetItem;
                    dropInfo.InsertIndex = index;
                }
                else
                {
                    dropInfo.InsertPosition = RelativeInsertPosition.AfterTargetItem;
                    dropInfo.InsertIndex = index + 1;
                }

                if (y > height / 4 && y < height * 3 / 4)
                {
                    dropInfo.InsertPosition |= RelativeInsertPosition.TargetItemCenter;
                }
            }

            dropInfo.UnfilteredInsertIndex = UnfilteredIndex(target, targetCollection, dropInfo.InsertIndex);
            return dropInfo;
        }

        private static int UnfilteredIndex(ItemsControl target, IEnumerable targetCollection, int insertIndex)
        {
            IList list = TypeUtilities.TryGetList(targetCollection);
            if (list == null)
            {
                return insertIndex;
            }
            if (insertIndex < target.Items.Count)
            {
                int index = list.IndexOf(target.Items[insertIndex]);
                return index < 0 ? list.Count : index;
            }
            if (target.Items.Count > 0)
            {
                return list.IndexOf(target.Items[target.Items.Count - 1]) + 1;
            }
            return list.Count;
        }

        private static object ItemUnder(ItemsControl itemsControl, DependencyObject element)
        {
            while (element != null && element != itemsControl)
            {
                if (element is FrameworkElement fe && itemsControl.ItemContainerGenerator.ItemFromContainer(fe) != DependencyProperty.UnsetValue)
                {
                    return itemsControl.ItemContainerGenerator.ItemFromContainer(fe);
                }
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return null;
        }
    }
}
