using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using LORVIVIO.Editor.Controls.Commands;

namespace LORVIVIO.Editor.Controls.Helpers
{
	/// <summary>
	/// Provides a spell check properties and methods.
	/// </summary>
	public class RsSpellCheckHelper
	{
		#region Fields
		/// <summary>
		/// Identifies the SpellCheckEnabeld attached dependency property.
		/// </summary>
		public static readonly DependencyProperty SpellCheckEnabledProperty =
			DependencyProperty.RegisterAttached(
				"SpellCheckEnabled",
				typeof(bool),
				typeof(RsSpellCheckHelper),
				new PropertyMetadata(false, new PropertyChangedCallback(OnSpellCheckEnabledChanged)));
		/// <summary>
		/// The guid used to tag item that are spelling error elements.
		/// </summary>
		private static readonly Guid SpellingErrorElementGuid = new Guid("A936DEE8-528A-44E2-8824-41BCA5A38D9E");
		#endregion

		#region Methods
		/// <summary>
		/// Gets the value of the SpellCheckEnabled attached dependency property.
		/// </summary>
		/// <param name="element">
		/// The element whose dependency property should be returned.
		/// </param>
		/// <returns>
		/// The value of the SpellCheckEnabled attached dependency property.
		/// </returns>
		public static bool GetSpellCheckEnabled(DependencyObject element)
		{
			return (bool)element.GetValue(SpellCheckEnabledProperty);
		}

		/// <summary>
		/// Sets the value of the SpellCheckEnabled attached dependency property.
		/// </summary>
		/// <param name="element">
		/// The element whose dependency property should be set.
		/// </param>
		/// <param name="value">
		/// The value to set onto the dependency property.
		/// </param>
		public static void SetSpellCheckEnabled(DependencyObject element, bool value)
		{
			element.SetValue(SpellCheckEnabledProperty, value);
		}

		/// <summary>
		/// Adds the ignore all menu item to the context menu.
		/// </summary>
		/// <param name="contextMenu">
		/// The context menu to add the menu item to.
		/// </param>
		/// <param name="textBox">
		/// The text box the context menu is attached to.
		/// </param>
		private static void AddIgnoreAllMenuItem(ContextMenu contextMenu, TextBox textBox)
		{
			MenuItem ignoreMenuItem = GetNewMenuItem("Ignore All", EditingCommands.IgnoreSpellingError, textBox, false);

			AddItemToMenu(contextMenu, ignoreMenuItem);
		}

		/// <summary>
		/// Adds an item with an identifier to the context menu.
		/// </summary>
		/// <param name="contextmenu">
		/// The current context menu.
		/// </param>
		/// <param name="controlToAdd">
		/// The control to add.
		/// </param>
		private static void AddItemToMenu(ContextMenu contextmenu, Control controlToAdd)
		{
			// The Guid tag is the only marker ClearPreviousSpellingCheckItems looks for, so every
			// item added here must pass through this method to be removed later.
			controlToAdd.Tag = SpellingErrorElementGuid;
			// Each item goes in at index 0, so the last item added ends up at the top of the menu.
			// Suggestions "a" then "b" appear as "b", "a" above the separator, "Ignore All",
			// another separator and then the existing items.
			contextmenu.Items.Insert(0, controlToAdd);
		}

		/// <summary>
		/// Adds any new spelling suggestions to the context menu.
		/// </summary>
		/// <param name="contextMenu">
		/// The context menu to add the suggestions to.
		/// </param>
		/// <param name="textBox">
		/// The text box the context menu is attached to.
		/// </param>
		private static void AddNewSpellingSuggestions(ContextMenu contextMenu, TextBox textBox)
		{
			// Without a spelling error at the caret, nothing is added and the menu shows only its
			// own items.
			SpellingError spellingError = GetSpellingErrorAtCaret(textBox);
			if (spellingError == null)
			{
				return;
			}

			AddMenuSeparator(contextMenu);
			AddIgnoreAllMenuItem(contextMenu, textBox);

			List<string> spellingSuggestions = GetSpellingSuggestions(spellingError);
			// A misspelled word with no suggestions still gets the separator and "Ignore All";
			// only the second separator and the suggestions are skipped.
			if (spellingSuggestions.Any() is false)
			{
				return;
			}

			// This separator is inserted after "Ignore All", so it sits above that item and below
			// the suggestions.
			AddMenuSeparator(contextMenu);

			AddSpellingSuggestions(contextMenu, spellingSuggestions, textBox);
		}

		/// <summary>
		/// Adds a separator to the context menu.
		/// </summary>
		/// <param name="contextMenu">
		/// The context menu to add the separator to.
		/// </param>
		private static void AddMenuSeparator(ContextMenu contextMenu)
		{
			Separator menuItemSeparator = new Separator();
			AddItemToMenu(contextMenu, menuItemSeparator);
		}

		/// <summary>
		/// Adds any new spelling suggestions to the context menu.
		/// </summary>
		/// <param name="contextMenu">
		/// The context menu to add the suggestions to.
		/// </param>
		/// <param name="spellingSuggestions">
		/// The spelling suggestions to add to the context menu.
		/// </param>
		/// <param name="textBox">
		/// The text box the context menu is attached to.
		/// </param>
		private static void AddSpellingSuggestions(ContextMenu contextMenu, List<string> spellingSuggestions, TextBox textBox)
		{
			foreach (string suggestion in spellingSuggestions)
			{
				// Suggestions are bold so they stand out from the menu's own items. The header
				// string is also the command parameter, so the chosen text replaces the error.
				MenuItem menuItemCorrectSpelling =
					GetNewMenuItem(suggestion, EditingCommands.CorrectSpellingError, textBox, true);

				AddItemToMenu(contextMenu, menuItemCorrectSpelling);
			}
		}

		/// <summary>
		/// Adds any new spelling suggestions to the context menu.
		/// </summary>
		/// <param name="contextMenu">
		/// The context menu to add the suggestions to.
		/// </param>
		/// <param name="textBox">
		/// The text box the context menu is attached to.
		/// </param>
		private static void AddSpellingSuggestionsToContextMenu(ContextMenu contextMenu, TextBox textBox)
		{
			// Items from the last opening are cleared first, so opening the menu again does not
			// stack duplicate suggestions.
			ClearPreviousSpellingCheckItems(contextMenu);
			AddNewSpellingSuggestions(contextMenu, textBox);
		}

		/// <summary>
		/// Removes any spelling check items from the context menu.
		/// </summary>
		/// <param name="menu">
		/// The menu to remove items from.
		/// </param>
		private static void ClearPreviousSpellingCheckItems(ContextMenu menu)
		{
			// Items are removed while iterating by index.
			for (int i = 0; i < menu.Items.Count; i++)
			{
				// Menu items that are not FrameworkElements, such as plain strings, cannot carry a
				// tag and are kept.
				FrameworkElement menuItem = menu.Items[i] as FrameworkElement;
				// The tag holds a boxed Guid, and Equals compares its value. Untagged items give
				// null, and "is true" treats them as no match.
				if (menuItem?.Tag?.Equals(SpellingErrorElementGuid) is true)
				{
					menu.Items.Remove(menu.Items[i]);
					// After a removal the next item moves into slot i, so i is decreased to check
					// that slot again rather than skip it.
					i--;
				}
			}
		}

		/// <summary>
		/// Gets a new menu item containing the specified parameters.
		/// </summary>
		/// <param name="menuItemHeader">
		/// The header of the new menu item.
		/// </param>
		/// <param name="menuItemCommand">
		/// The commad to wire up to the new menu item.
		/// </param>
		/// <param name="commandTarget">
		/// The commad target to wire up to the new menu item.
		/// </param>
		/// <param name="isBold">
		/// A value indicating if the new menu items text should be bold or not.
		/// </param>
		/// <returns>
		/// The new menu item based on the specified parameters.
		/// </returns>
		private static MenuItem GetNewMenuItem(
			string menuItemHeader,
			ICommand menuItemCommand,
			TextBoxBase commandTarget,
			bool isBold)
		{
			// A TextBlock header is needed for bold text, so CommandParameter is set from the
			// plain string and not taken from Header.
			RsMenuItem menuItem = new RsMenuItem()
			{
				Header = isBold ? (object)new TextBlock { Text = menuItemHeader, FontWeight = FontWeights.Bold } : menuItemHeader,
				Command = menuItemCommand,
				CommandParameter = menuItemHeader,
				CommandTarget = commandTarget
			};

			return menuItem;
		}

		/// <summary>
		/// Gets the spelling error located at the caret position.
		/// </summary>
		/// <param name="textBox">
		/// The text box that contains the potential spelling errors.
		/// </param>
		private static SpellingError GetSpellingErrorAtCaret(TextBox textBox)
		{
			// The caret position decides which word is checked, not the point where the mouse was
			// clicked.
			int indexAtCaret = textBox.CaretIndex;

			return textBox.GetSpellingError(indexAtCaret);
		}

		/// <summary>
		/// Gets the spelling suggestions for the specified spelling error.
		/// </summary>
		/// <param name="spellingError">
		/// The spelling error to get the suggestions for.
		/// </param>
		/// <returns>
		/// A list containing the spelling suggestions for the specified spelling error.
		/// </returns>
		private static List<string> GetSpellingSuggestions(SpellingError spellingError)
		{
			return spellingError.Suggestions.ToList();
		}

		/// <summary>
		/// Handles the menu closing for the text box.
		/// </summary>
		/// <param name="sender">
		/// The object that raised the event.
		/// </param>
		/// <param name="e">
		/// The event data for the change.
		/// </param>
		private static void OnTextBoxContextMenuClosing(object sender, ContextMenuEventArgs e)
		{
			TextBox textBox = sender as TextBox;
			// A text box without a context menu has nothing to clear.
			if (textBox?.ContextMenu is null)
			{
				return;
			}

			ClearPreviousSpellingCheckItems(textBox.ContextMenu);
		}

		/// <summary>
		/// Handles the menu opening for the text box.
		/// </summary>
		/// <param name="sender">
		/// The object that raised the event.
		/// </param>
		/// <param name="e">
		/// Event data that describes where the routed event originated.
		/// </param>
		private static void OnTextBoxContextMenuOpenening(object sender, ContextMenuEventArgs e)
		{
			TextBox textBox = sender as TextBox;
			if (textBox is null)
			{
				return;
			}

			ContextMenu contextMenu = textBox.ContextMenu;
			// Suggestions are added only to a context menu the text box already has; none is
			// created here.
			if (contextMenu is null)
			{
				return;
			}

			AddSpellingSuggestionsToContextMenu(contextMenu, textBox);
		}

		/// <summary>
		/// Triggered when the SpellCheckEnabled attached properties value has changed.
		/// </summary>
		/// <param name="dependencyObject">
		/// The dependency object whose property has changed.
		/// </param>
		/// <param name="dependencyPropertyChangedEventArgs">
		/// The event data for the change.
		/// </param>
		private static void OnSpellCheckEnabledChanged(
			DependencyObject dependencyObject,
			DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			// The attached property can be set on any element, but only TextBox instances are
			// handled and others are ignored.
			TextBox textbox = dependencyObject as TextBox;
			if (textbox is null)
			{
				return;
			}
			bool newValue = (bool)dependencyPropertyChangedEventArgs.NewValue;
			if (newValue)
			{
				textbox.ContextMenuOpening += new ContextMenuEventHandler(OnTextBoxContextMenuOpenening);
				// The WPF spell checker is switched on together with the menu handling, because
				// GetSpellingError only reports errors while SpellCheck.IsEnabled is true.
				textbox.SetValue(SpellCheck.IsEnabledProperty, true);
			}
			else
			{
				textbox.ContextMenuClosing += new ContextMenuEventHandler(OnTextBoxContextMenuClosing);
				textbox.SetValue(SpellCheck.IsEnabledProperty, false);
			}
		}
		#endregion
	} // LORVIVIO.Editor.Controls.Helpers.RsSpellCheckHelper {Class}
} // LORVIVIO.Editor.Controls.Helpers {Namespace}
