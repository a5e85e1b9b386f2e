using System;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Defines the set of valid identifiers for entries within the dictionary that the
    /// colour theme maps themselves internally.
    /// </summary>
    public enum ThemeResourceId : UInt16
    {
        /// <summary>
        /// Invalid theme resource. This should never be used.
        /// </summary>
        NotSet,

        /// <summary>
        /// The background for any element that is accentuated.
        /// </summary>
        AccentBackground,

        /// <summary>
        /// The foreground for any element that is accentuated; this should always have good
        /// contact with the accent background colour.
        /// </summary>
        AccentForeground,

        /// <summary>
        /// The background for any element that at the first level of elevation.
        /// </summary>
        Elevation1Background,

        /// <summary>
        /// The foreground for any element that at the first level of elevation; this should
        /// always have good contact with the elevation 1 background colour.
        /// </summary>
        Elevation1Foreground,

        /// <summary>
        /// The foreground that is on-top of the <see cref="Elevation1Foreground"/>; but is a
        /// greyed foreground to represent a disabled state. This should always have good
        /// contact with the elevation 1 background colour.
        /// </summary>
        Elevation1ForegroundDisabled,

        /// <summary>
        /// The background for any element that at the second level of elevation.
        /// </summary>
        Elevation2Background,

        /// <summary>
        /// The foreground for any element that at the second level of elevation; this should
        /// always have good contact with the elevation 2 background colour.
        /// </summary>
        Elevation2Foreground,

        /// <summary>
        /// The foreground that is on-top of the <see cref="Elevation2Foreground"/>; but is a
        /// greyed foreground to represent a disabled state. This should always have good
        /// contact with the elevation 2 background colour.
        /// </summary>
        Elevation2ForegroundDisabled,

        /// <summary>
        /// The background for any element that at the third level of elevation.
        /// </summary>
        Elevation3Background,

        /// <summary>
        /// The foreground for any element that at the third level of elevation; this should
        /// always have good contact with the elevation 3 background colour.
        /// </summary>
        Elevation3Foreground,

        /// <summary>
        /// The foreground that is on-top of the <see cref="Elevation3Foreground"/>; but is a
        /// greyed foreground to represent a disabled state. This should always have good
        /// contact with the elevation 3 background colour.
        /// </summary>
        Elevation3ForegroundDisabled,

        /// <summary>
        /// The background for any element that at the fourth level of elevation.
        /// </summary>
        Elevation4Background,

        /// <summary>
        /// The foreground for any element that at the fourth level of elevation; this should
        /// always have good contact with the elevation 4 background colour.
        /// </summary>
        Elevation4Foreground,

        /// <summary>
        /// The foreground that is on-top of the <see cref="Elevation4Foreground"/>; but is a
        /// greyed foreground to represent a disabled state. This should always have good
        /// contact with the elevation 4 background colour.
        /// </summary>
        Elevation4ForegroundDisabled,

        /// <summary>
        /// The background for any element that at the fifth level of elevation.
        /// </summary>
        Elevation5Background,

        /// <summary>
        /// The foreground for any element that at the fifth level of elevation; this should
        /// always have good contact with the elevation 5 background colour.
        /// </summary>
        Elevation5Foreground,

        /// <summary>
        /// The foreground that is on-top of the <see cref="Elevation5Foreground"/>; but is a
        /// greyed foreground to represent a disabled state. This should always have good
        /// contact with the elevation 5 background colour.
        /// </summary>
        Elevation5ForegroundDisabled,

        /// <summary>
        /// The background for any element that at the sixth level of elevation.
        /// </summary>
        Elevation6Background,

        /// <summary>
        /// The foreground for any element that at the sixth level of elevation; this should
        /// always have good contact with the elevation 6 background colour.
        /// </summary>
        Elevation6Foreground,

        /// <summary>
        /// The foreground that is on-top of the <see cref="Elevation6Foreground"/>; but is a
        /// greyed foreground to represent a disabled state. This should always have good
        /// contact with the elevation 6 background colour.
        /// </summary>
        Elevation6ForegroundDisabled,

        /// <summary>
        /// The shadow colour for the entire theme.
        /// </summary>
        Shadow,

        /// <summary>
        /// No member from here on sets its own value, so each one is one more than the member above
        /// it. FlyoutBackground is 22, because NotSet is 0 and the 21 members before it count up by
        /// one. Inserting, removing or reordering a member renumbers every member after it, so a
        /// number kept outside this enum would then name a different entry.
        /// </summary>
        FlyoutBackground,
        FlyoutForeground,
        FlyoutHighlight,
        FlyoutShadow,
        SystemMenu,
        SystemMenuInactive,
        TitleBar,
        TitleBarText,
        TitleBarTextInactive,
        TitleBarTextDisabled,
        TitleBarButtonBackground,
        TitleBarButtonBackgroundHover,
        TitleBarButtonBackgroundPressed,
        TitleBarButtonBackgroundDisabled,
        TitleBarButtonForeground,
        TitleBarButtonForegroundHover,
        TitleBarButtonForegroundPressed,
        TitleBarButtonForegroundDisabled,
        /// <summary>
        /// The close button has entries only for its hover and pressed states. Its normal and
        /// disabled states have no identifier of their own in this enum.
        /// </summary>
        TitleBarCloseButtonBackgroundHover,
        TitleBarCloseButtonBackgroundPressed,
        TitleBarCloseButtonForegroundHover,
        TitleBarCloseButtonForegroundPressed,
        WindowTitleCardBackground,
        WindowTitleCardBackgroundNoMenu,
        WindowTitleCardForeground,
        WindowTitleCardForegroundInactive,
        Window,
        WindowBorder,
        WindowText,
        WindowTextFocused,
        WindowBorderInactive,
        /// <summary>
        /// The menu flyout item groups list each part (Background, Border, Foreground) with its
        /// plain, Hover and Disabled variants together. The button groups below are laid out the
        /// other way round, by state first and then by part. New entries should follow the layout
        /// of the group they join.
        /// </summary>
        MenuFlyoutBackground,
        MenuFlyoutBorder,
        MenuFlyoutForeground,
        MenuFlyoutCommandItemBackground,
        MenuFlyoutCommandItemBackgroundHover,
        MenuFlyoutCommandItemBackgroundDisabled,
        MenuFlyoutCommandItemBorder,
        MenuFlyoutCommandItemBorderHover,
        MenuFlyoutCommandItemBorderDisabled,
        MenuFlyoutCommandItemForeground,
        MenuFlyoutCommandItemForegroundHover,
        MenuFlyoutCommandItemForegroundDisabled,
        MenuFlyoutCheckableItemBackground,
        MenuFlyoutCheckableItemBackgroundHover,
        MenuFlyoutCheckableItemBackgroundDisabled,
        MenuFlyoutCheckableItemBorder,
        MenuFlyoutCheckableItemBorderHover,
        MenuFlyoutCheckableItemBorderDisabled,
        MenuFlyoutCheckableItemForeground,
        MenuFlyoutCheckableItemForegroundHover,
        MenuFlyoutCheckableItemForegroundDisabled,
        /// <summary>
        /// Only checkable items have glyph entries. The glyph has a plain and a Disabled variant
        /// but no Hover variant.
        /// </summary>
        MenuFlyoutCheckableItemGlyph,
        MenuFlyoutCheckableItemGlyphDisabled,
        MenuFlyoutSubItemBackground,
        MenuFlyoutSubItemBackgroundHover,
        MenuFlyoutSubItemBackgroundDisabled,
        MenuFlyoutSubItemBorder,
        MenuFlyoutSubItemBorderHover,
        MenuFlyoutSubItemBorderDisabled,
        MenuFlyoutSubItemForeground,
        MenuFlyoutSubItemForegroundHover,
        MenuFlyoutSubItemForegroundDisabled,
        MenuFlyoutSeparatorFill,
        MenuFlyoutSeparatorForeground,
        /// <summary>
        /// Each button state (plain, Hover, Pressed, Disabled) lists Background, Border and
        /// Foreground in that order. That gives twelve entries per button group.
        /// </summary>
        ButtonBackground,
        ButtonBorder,
        ButtonForeground,
        ButtonBackgroundHover,
        ButtonBorderHover,
        ButtonForegroundHover,
        ButtonBackgroundPressed,
        ButtonBorderPressed,
        ButtonForegroundPressed,
        ButtonBackgroundDisabled,
        ButtonBorderDisabled,
        ButtonForegroundDisabled,
        ToggleButtonBackground,
        ToggleButtonBorder,
        ToggleButtonForeground,
        ToggleButtonBackgroundHover,
        ToggleButtonBorderHover,
        ToggleButtonForegroundHover,
        ToggleButtonBackgroundPressed,
        ToggleButtonBorderPressed,
        ToggleButtonForegroundPressed,
        ToggleButtonBackgroundDisabled,
        ToggleButtonBorderDisabled,
        ToggleButtonForegroundDisabled,
        /// <summary>
        /// The Checked entries repeat the four states in the same order. ToggleButton therefore
        /// spans 24 entries, twice the size of the plain button group.
        /// </summary>
        ToggleButtonBackgroundChecked,
        ToggleButtonBorderChecked,
        ToggleButtonForegroundChecked,
        ToggleButtonBackgroundHoverChecked,
        ToggleButtonBorderHoverChecked,
        ToggleButtonForegroundHoverChecked,
        ToggleButtonBackgroundPressedChecked,
        ToggleButtonBorderPressedChecked,
        ToggleButtonForegroundPressedChecked,
        ToggleButtonBackgroundDisabledChecked,
        ToggleButtonBorderDisabledChecked,
        ToggleButtonForegroundDisabledChecked,
        HyperlinkButtonForeground,
        HyperlinkButtonForegroundHover,
        HyperlinkButtonForegroundPressed,
        HyperlinkButtonForegroundDisabled,
        DropDownButtonBackground,
        DropDownButtonBorder,
        DropDownButtonForeground,
        DropDownButtonBackgroundHover,
        DropDownButtonBorderHover,
        DropDownButtonForegroundHover,
        DropDownButtonBackgroundPressed,
        DropDownButtonBorderPressed,
        DropDownButtonForegroundPressed,
        DropDownButtonBackgroundDisabled,
        DropDownButtonBorderDisabled,
        DropDownButtonForegroundDisabled,
        /// <summary>
        /// The drop-down colour picker repeats the drop-down button layout and adds one Selection
        /// entry at the end.
        /// </summary>
        DropDownColourPickerBackground,
        DropDownColourPickerBorder,
        DropDownColourPickerForeground,
        DropDownColourPickerBackgroundHover,
        DropDownColourPickerBorderHover,
        DropDownColourPickerForegroundHover,
        DropDownColourPickerBackgroundPressed,
        DropDownColourPickerBorderPressed,
        DropDownColourPickerForegroundPressed,
        DropDownColourPickerBackgroundDisabled,
        DropDownColourPickerBorderDisabled,
        DropDownColourPickerForegroundDisabled,
        DropDownColourPickerSelection,
        /// <summary>
        /// Menu bar items pair a background and a foreground for each state, with no border
        /// entries.
        /// </summary>
        MenuBarBackground,
        MenuBarItemBackground,
        MenuBarItemForeground,
        MenuBarItemHighlightedBackground,
        MenuBarItemHighlightedForeground,
        MenuBarItemOpenedBackground,
        MenuBarItemOpenedForeground,
        MenuBarItemDisabledBackground,
        MenuBarItemDisabledForeground,
        ViewGroupHeaderBackground,
        /// <summary>
        /// The DocumentGroupItem block further down matches this ToolWindowGroupItem block entry
        /// for entry, 48 entries each. A state or part added to one block has no counterpart in the
        /// other unless it is added there too.
        /// </summary>
        ToolWindowGroupItemBackground,
        ToolWindowGroupItemBorder,
        ToolWindowGroupItemForeground,
        ToolWindowGroupItemBackgroundHover,
        ToolWindowGroupItemBorderHover,
        ToolWindowGroupItemForegroundHover,
        ToolWindowGroupItemBackgroundSelected,
        ToolWindowGroupItemBorderSelected,
        ToolWindowGroupItemForegroundSelected,
        ToolWindowGroupItemBackgroundActive,
        ToolWindowGroupItemBorderActive,
        ToolWindowGroupItemForegroundActive,
        ToolWindowGroupItemBackgroundActiveHover,
        ToolWindowGroupItemBorderActiveHover,
        ToolWindowGroupItemForegroundActiveHover,
        ToolWindowGroupItemBackgroundSelectedHover,
        ToolWindowGroupItemBorderSelectedHover,
        ToolWindowGroupItemForegroundSelectedHover,
        /// <summary>
        /// Item buttons have Pressed variants for the plain, Selected and Active states. The items
        /// themselves have only Hover variants.
        /// </summary>
        ToolWindowGroupItemButtonBackground,
        ToolWindowGroupItemButtonBorder,
        ToolWindowGroupItemButtonForeground,
        ToolWindowGroupItemButtonBackgroundHover,
        ToolWindowGroupItemButtonBorderHover,
        ToolWindowGroupItemButtonForegroundHover,
        ToolWindowGroupItemButtonBackgroundPressed,
        ToolWindowGroupItemButtonBorderPressed,
        ToolWindowGroupItemButtonForegroundPressed,
        ToolWindowGroupItemButtonBackgroundSelected,
        ToolWindowGroupItemButtonBorderSelected,
        ToolWindowGroupItemButtonForegroundSelected,
        ToolWindowGroupItemButtonBackgroundSelectedHover,
        ToolWindowGroupItemButtonBorderSelectedHover,
        ToolWindowGroupItemButtonForegroundSelectedHover,
        ToolWindowGroupItemButtonBackgroundSelectedPressed,
        ToolWindowGroupItemButtonBorderSelectedPressed,
        ToolWindowGroupItemButtonForegroundSelectedPressed,
        ToolWindowGroupItemButtonBackgroundActive,
        ToolWindowGroupItemButtonBorderActive,
        ToolWindowGroupItemButtonForegroundActive,
        ToolWindowGroupItemButtonBackgroundActiveHover,
        ToolWindowGroupItemButtonBorderActiveHover,
        ToolWindowGroupItemButtonForegroundActiveHover,
        ToolWindowGroupItemButtonBackgroundActivePressed,
        ToolWindowGroupItemButtonBorderActivePressed,
        ToolWindowGroupItemButtonForegroundActivePressed,
        ToolWindowGroupItemButtonBackgroundDisabled,
        ToolWindowGroupItemButtonBorderDisabled,
        ToolWindowGroupItemButtonForegroundDisabled,
        ToolWindowGroupBackground,
        ToolWindowGroupForeground,
        DocumentGroupItemBackground,
        DocumentGroupItemBorder,
        DocumentGroupItemForeground,
        DocumentGroupItemBackgroundHover,
        DocumentGroupItemBorderHover,
        DocumentGroupItemForegroundHover,
        DocumentGroupItemBackgroundSelected,
        DocumentGroupItemBorderSelected,
        DocumentGroupItemForegroundSelected,
        DocumentGroupItemBackgroundActive,
        DocumentGroupItemBorderActive,
        DocumentGroupItemForegroundActive,
        DocumentGroupItemBackgroundActiveHover,
        DocumentGroupItemBorderActiveHover,
        DocumentGroupItemForegroundActiveHover,
        DocumentGroupItemBackgroundSelectedHover,
        DocumentGroupItemBorderSelectedHover,
        DocumentGroupItemForegroundSelectedHover,
        DocumentGroupItemButtonBackground,
        DocumentGroupItemButtonBorder,
        DocumentGroupItemButtonForeground,
        DocumentGroupItemButtonBackgroundHover,
        DocumentGroupItemButtonBorderHover,
        DocumentGroupItemButtonForegroundHover,
        DocumentGroupItemButtonBackgroundPressed,
        DocumentGroupItemButtonBorderPressed,
        DocumentGroupItemButtonForegroundPressed,
        DocumentGroupItemButtonBackgroundSelected,
        DocumentGroupItemButtonBorderSelected,
        DocumentGroupItemButtonForegroundSelected,
        DocumentGroupItemButtonBackgroundSelectedHover,
        DocumentGroupItemButtonBorderSelectedHover,
        DocumentGroupItemButtonForegroundSelectedHover,
        DocumentGroupItemButtonBackgroundSelectedPressed,
        DocumentGroupItemButtonBorderSelectedPressed,
        DocumentGroupItemButtonForegroundSelectedPressed,
        DocumentGroupItemButtonBackgroundActive,
        DocumentGroupItemButtonBorderActive,
        DocumentGroupItemButtonForegroundActive,
        DocumentGroupItemButtonBackgroundActiveHover,
        DocumentGroupItemButtonBorderActiveHover,
        DocumentGroupItemButtonForegroundActiveHover,
        DocumentGroupItemButtonBackgroundActivePressed,
        DocumentGroupItemButtonBorderActivePressed,
        DocumentGroupItemButtonForegroundActivePressed,
        DocumentGroupItemButtonBackgroundDisabled,
        DocumentGroupItemButtonBorderDisabled,
        DocumentGroupItemButtonForegroundDisabled,
        DocumentGroupBackground,
        DocumentGroupForeground,
        /// <summary>
        /// Colour picker entries are grouped by part, each with plain, Hover and Disabled variants.
        /// Input and InputHex also carry Caret entries, and only InputHex has Watermark entries.
        /// </summary>
        ColourPickerBackground,
        ColourPickerBackgroundHover,
        ColourPickerBackgroundDisabled,
        ColourPickerBorder,
        ColourPickerBorderHover,
        ColourPickerBorderDisabled,
        ColourPickerForeground,
        ColourPickerForegroundHover,
        ColourPickerForegroundDisabled,
        ColourPickerInputBackground,
        ColourPickerInputBackgroundHover,
        ColourPickerInputBackgroundDisabled,
        ColourPickerInputBorder,
        ColourPickerInputBorderHover,
        ColourPickerInputBorderDisabled,
        ColourPickerInputForeground,
        ColourPickerInputForegroundHover,
        ColourPickerInputForegroundDisabled,
        ColourPickerInputCaret,
        ColourPickerInputCaretHover,
        ColourPickerInputCaretDisabled,
        ColourPickerInputHexBackground,
        ColourPickerInputHexBackgroundHover,
        ColourPickerInputHexBackgroundDisabled,
        ColourPickerInputHexBorder,
        ColourPickerInputHexBorderHover,
        ColourPickerInputHexBorderDisabled,
        ColourPickerInputHexForeground,
        ColourPickerInputHexForegroundHover,
        ColourPickerInputHexForegroundDisabled,
        ColourPickerInputHexCaret,
        ColourPickerInputHexCaretHover,
        ColourPickerInputHexCaretDisabled,
        ColourPickerInputHexWatermark,
        ColourPickerInputHexWatermarkHover,
        ColourPickerInputHexWatermarkDisabled,
        /// <summary>
        /// The slider's own Border, Background and Foreground have no state variants. Only its
        /// input entries vary by Hover and Disabled.
        /// </summary>
        ColourChannelSliderBorder,
        ColourChannelSliderBackground,
        ColourChannelSliderForeground,
        ColourChannelSliderInputBackground,
        ColourChannelSliderInputBackgroundHover,
        ColourChannelSliderInputBackgroundDisabled,
        ColourChannelSliderInputBorder,
        ColourChannelSliderInputBorderHover,
        ColourChannelSliderInputBorderDisabled,
        ColourChannelSliderInputForeground,
        ColourChannelSliderInputForegroundHover,
        ColourChannelSliderInputForegroundDisabled,
        ColourChannelSliderInputCaret,
        ColourChannelSliderInputCaretHover,
        ColourChannelSliderInputCaretDisabled,
        /// <summary>
        /// The scroll pad uses Drag as a state, in place of the Pressed state the buttons use.
        /// </summary>
        ScrollPadBackground,
        ScrollPadBackgroundHover,
        ScrollPadBackgroundDrag,
        ScrollPadBackgroundDisabled,
        ScrollPadBorder,
        ScrollPadBorderHover,
        ScrollPadBorderDrag,
        ScrollPadBorderDisabled,
        ChromeButton,
        ChromeButtonHover,
        ChromeButtonPressed,
        ChromeButtonGlyph,
        ChromeButtonGlyphHover,
        ChromeButtonGlyphPressed,
        ChromeButtonGlyphDisabled,
        ChromeCloseButtonGlyphHover,
        ChromeCloseButtonGlyphPressed,
        ChromeCloseButtonHover,
        ChromeCloseButtonPressed,
        ChromeGlyph,
        ChromeGlyphInactive,
        /// <summary>
        /// From here to the end, members are listed alphabetically by name. Adding one in its
        /// alphabetical place still renumbers every member that follows it.
        /// </summary>
        DockingDocument,
        DockingDocumentActive,
        DockingDocumentActiveText,
        DockingDocumentButton,
        DockingDocumentButtonActive,
        DockingDocumentButtonActiveHover,
        DockingDocumentButtonActivePressed,
        DockingDocumentButtonHover,
        DockingDocumentButtonPressed,
        DockingDocumentGlyph,
        DockingDocumentGlyphActive,
        DockingDocumentGlyphActiveHover,
        DockingDocumentGlyphActivePressed,
        DockingDocumentGlyphHover,
        DockingDocumentGlyphPressed,
        DockingDocumentHover,
        DockingDocumentHoverButton,
        DockingDocumentHoverButtonHover,
        DockingDocumentHoverButtonPressed,
        DockingDocumentHoverGlyph,
        DockingDocumentHoverGlyphHover,
        DockingDocumentHoverGlyphPressed,
        DockingDocumentHoverText,
        DockingDocumentSelected,
        DockingDocumentSelectedText,
        DockingDocumentText,
        DockingHeader,
        DockingHeaderActive,
        DockingHeaderActiveText,
        DockingHeaderActiveTexture,
        DockingHeaderButton,
        DockingHeaderButtonActive,
        DockingHeaderButtonActiveHover,
        DockingHeaderButtonActivePressed,
        DockingHeaderButtonHover,
        DockingHeaderButtonPressed,
        DockingHeaderGlyph,
        DockingHeaderGlyphActive,
        DockingHeaderGlyphActiveHover,
        DockingHeaderGlyphActivePressed,
        DockingHeaderGlyphHover,
        DockingHeaderGlyphPressed,
        DockingHeaderText,
        DockingHeaderTexture,
        DockingItem,
        DockingItemActive,
        DockingItemActiveText,
        DockingItemHover,
        DockingItemHoverText,
        DockingItemSelected,
        DockingItemSelectedText,
        DockingItemText,
        DockingManager,
        DockingManagerButton,
        DockingManagerButtonHover,
        DockingManagerButtonPressed,
        DockingManagerGlyph,
        DockingManagerGlyphHover,
        DockingManagerGlyphPressed,
        DockingManagerText,
        MasterHighlight,
        MasterHighlightDarker1,
        MasterHighlightForeground,
        MasterHighlightLighter1,
        Menu,
        MenuText,
        OverlayPreviewBackground,
        OverlayPreviewBorder,
        OverlayTargetArrowGlyph,
        OverlayTargetBackground,
        OverlayTargetGlyph,
        OverlayWindow,
        OverlayWindowBorder,
        Popup,
        PopupBorder,
        PopupText,
        /// <summary>
        /// ToolBarTray is the last member, with value 410. Casting any larger number to this enum
        /// yields a value that names no member, and Enum.IsDefined returns false for it.
        /// </summary>
        ToolBarTray
    } // LORVIVIO.Editor.UI.Media.ThemeResourceId {Enum}
} // LORVIVIO.Editor.UI.Media
