// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop), which is not served: the drag and
// drop information that DragDrop hands to an IDropTarget handler.
using System;
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragEnter(IDropInfo dropInfo);
        void DragLeave(IDropInfo dropInfo);
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public interface IDragInfo
    {
        object Data { get; }
        object VisualSource { get; }
        IEnumerable SourceCollection { get; }
    }

    public interface IDropInfo
    {
        object Data { get; }
        IDragInfo DragInfo { get; }
        object VisualTarget { get; }
        object VisualTargetItem { get; }
        IEnumerable TargetCollection { get; }
        int InsertIndex { get; }
        int UnfilteredInsertIndex { get; }
        RelativeInsertPosition InsertPosition { get; }
        DragDropKeyStates KeyStates { get; }
        DragDropEffects Effects { get; set; }
        Type DropTargetAdorner { get; set; }
    }

    [Flags]
    public enum RelativeInsertPosition
    {
        None = 0,
        BeforeTargetItem = 1,
        AfterTargetItem = 2,
        TargetItemCenter = 4,
    }

    // The kinds of adorner a handler may ask for; this stand-in draws none.
    public static class DropTargetAdorners
    {
        /// <summary>
        /// Here both adorner types are empty private classes. In gong-wpf-dragdrop they name real
        /// WPF Adorner subclasses that draw a highlight or an insertion line.
        /// </summary>
        public static Type Highlight { get; } = typeof(HighlightAdorner);
        public static Type Insert { get; } = typeof(InsertAdorner);

        private class HighlightAdorner { }
        private class InsertAdorner { }
    }

    internal class DragInfo : IDragInfo
    {
        public object Data { get; set; }
        public object VisualSource { get; set; }
        public IEnumerable SourceCollection { get; set; }
    }

    internal class DropInfo : IDropInfo
    {
        public object Data { get; set; }
        public IDragInfo DragInfo { get; set; }
        public object VisualTarget { get; set; }
        public object VisualTargetItem { get; set; }
        public IEnumerable TargetCollection { get; set; }
        public int InsertIndex { get; set; }
        public int UnfilteredInsertIndex { get; set; }
        public RelativeInsertPosition InsertPosition { get; set; }
        public DragDropKeyStates KeyStates { get; set; }
        public DragDropEffects Effects { get; set; }
        public Type DropTargetAdorner { get; set; }
    }
}
