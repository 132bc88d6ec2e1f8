/*
 * Data holders for view rows. A VerticalBar stacks ViewItems, each tagging a model object with a
 * ViewTypes value and an optional identifier, and adds a margin, an optional tap action and an
 * optional background colour.
 */
using System;
using SelmeTia;
namespace SelmeTia.ViewModels.ViewModelItems
{
    public class VerticalBar
    {
        public ViewItem[] ViewItems;
        public bool FillParent;
        public readonly Margin Margin;
        public Action TapAction { get; private set; }
        public readonly SelmeTiaColor? BackgroundColor;
        public VerticalBar(ViewItem[] viewItems, bool fillParent = true, Margin? margin = null, Action tapAction = null, SelmeTiaColor? backgroundColor = null)
        {
            ViewItems = viewItems;
            FillParent = fillParent;
            // When no margin is given, 16 is applied on all sides.
            Margin = margin ?? Margins.All(16);
            TapAction = tapAction;
            BackgroundColor = backgroundColor;
        }
    }

    public class ViewItem
    {
        public readonly object Item;
        public readonly ViewTypes ViewType;
        public readonly string Identifier;

        public ViewItem(ViewTypes type, object model, string id = null)
        {
            Item = model;
            ViewType = type;
            Identifier = id;
        }
    }

}
