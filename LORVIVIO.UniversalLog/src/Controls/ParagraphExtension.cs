/*
 * Renders a bound collection of log component view models as colored text inside a WPF Paragraph,
 * through an attached property. Setting the property subscribes to the collection's change events
 * and records a weak collection-to-paragraph pair in a shared static table. The change handler
 * scans that table to find which paragraph to update. Added items each become an entry made of a
 * leader run, the message as runs and hyperlinks, and a closing LineBreak. Removed items are found
 * by their leader text, and any other change rebuilds the paragraph from the whole collection.
 */
using System; 
using System.Collections.Generic; 
using System.Collections.Specialized; 
using System.Diagnostics; 
using System.Linq; 
using System.Text;
using System.Windows; 
using System.Windows.Documents; 
using System.Windows.Media; 
using System.Windows.Navigation; 
using LORVIVIO.UniversalLog.ViewModel;

namespace LORVIVIO.UniversalLog.Controls
{
	public class ParagraphExtension
	{
		/// <summary>
		/// Callers pass an empty message slot, so for example 12:00, Info and Net give the leader
		/// "12:00[Info]:Net - ".
		/// </summary>
		public const string msgFmt = "{0}[{1}]:{2} - {3}";
		/// <summary>
		/// Each change of value goes through OnInlinesChanged, which hooks the new collection and
		/// rebuilds the paragraph.
		/// </summary>
		public static DependencyProperty ParagraphInlinesProperty = DependencyProperty.RegisterAttached(
			"ParagraphInlines", 
			typeof(IEnumerable<UniversalLogComponentViewModel>), 
			typeof(ParagraphExtension), 
			new PropertyMetadata(null, OnInlinesChanged));

		/// <summary>
		/// Weak references on both sides keep this static table from holding collections or
		/// paragraphs alive; WeakReference compares by reference, so every registration adds a new
		/// entry.
		/// </summary>
		private static Dictionary<WeakReference, WeakReference> Collections = new Dictionary<WeakReference, WeakReference>();
		/// <summary>
		/// Message and debug share the same dark blue, and any type not matched in OnItemsAdded
		/// falls back to black.
		/// </summary>
		private static SolidColorBrush ErrorBrush = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
		private static SolidColorBrush WarningBrush = new SolidColorBrush(Color.FromArgb(255, 128, 128, 0));
		private static SolidColorBrush MessageBrush = new SolidColorBrush(Color.FromArgb(255, 0, 0, 139));
		private static SolidColorBrush DebugBrush = new SolidColorBrush(Color.FromArgb(255, 0, 0, 139));

		/// <summary>
		/// Freezing makes the shared brushes immutable, so WPF can use them from any thread without
		/// change tracking.
		/// </summary>
		static ParagraphExtension()
		{
			ErrorBrush.Freeze();
			WarningBrush.Freeze();
			MessageBrush.Freeze();
			DebugBrush.Freeze();
		}

		public static void SetParagraphInlines(DependencyObject element, IEnumerable<UniversalLogComponentViewModel> value)
		{
			element.SetValue(ParagraphInlinesProperty, value);
		}

		public static IEnumerable<UniversalLogComponentViewModel> GetParagraphInlines(DependencyObject element)
		{
			return (IEnumerable<UniversalLogComponentViewModel>)element.GetValue(ParagraphInlinesProperty);
		}

		/// <summary>
		/// The old collection is unhooked before the Paragraph check, so it is released even on
		/// other targets; a sequence without change notifications is only rendered once by
		/// ResetInlines.
		/// </summary>
		private static void OnInlinesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue is INotifyCollectionChanged)
				(e.OldValue as INotifyCollectionChanged).CollectionChanged -= ItemsChanged;

			if (!(sender is Paragraph))
				return;

			if (e.NewValue is INotifyCollectionChanged)
			{
				(e.NewValue as INotifyCollectionChanged).CollectionChanged += ItemsChanged;
				Collections.Add(new WeakReference(e.NewValue), new WeakReference(sender));
			}

			ResetInlines(sender as Paragraph);
		}

		/// <summary>
		/// The scan does not stop at a match, so the last live pairing for a collection wins; with
		/// no match, paragraph stays null and the event is ignored.
		/// </summary>
		private static void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Paragraph paragraph = null;
			foreach (KeyValuePair<WeakReference, WeakReference> keyPair in Collections)
			{
				if (null != keyPair.Key.Target)
				{
					if (keyPair.Key.Target == sender)
					{
						paragraph = keyPair.Value.Target as Paragraph;
					}
				}
			}


			if (paragraph == null)
				return;

			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					OnItemsAdded(e.NewItems, e.NewStartingIndex, paragraph);
					break;
				case NotifyCollectionChangedAction.Remove:
					OnItemsRemoved(e.OldItems, paragraph);
					break;
				case NotifyCollectionChangedAction.Reset:
				default:
					ResetInlines(paragraph);
					break;
			}
		}

		/// <summary>
		/// Clearing first means a null collection leaves an empty paragraph; ToList supplies the
		/// IList that OnItemsAdded takes.
		/// </summary>
		private static void ResetInlines(Paragraph paragraph)
		{
			paragraph.Inlines.Clear();
			var inlines = GetParagraphInlines(paragraph);
			if (inlines == null)
				return;
			OnItemsAdded(inlines.ToList(), 0, paragraph);
		}

		/// <summary>
		/// Each item that is a non-profiling log component is appended after the existing inlines;
		/// items of any other type are skipped.
		/// </summary>
		private static void OnItemsAdded(System.Collections.IList newItems, int index, Paragraph paragraph)
		{
			if (newItems == null)
				return;
			
			// Find Index
			int checkedCount = 0;
			if (index != paragraph.Inlines.Count)
			{
				foreach (Inline currentInline in paragraph.Inlines)
				{
					if (checkedCount == index)
						break;
					checkedCount++;
				}
			}

			foreach (var newItem in newItems)
			{
				if (newItem is UniversalLogComponentViewModel)
				{
					var component = newItem as UniversalLogComponentViewModel;
					// Don't display Profiling Messages
					if (component.ComponentType != UniversalLogComponentTypes.Profiling)
					{
						SolidColorBrush dataBrush = Brushes.Black;
						switch (component.ComponentType)
						{
							case UniversalLogComponentTypes.DebugMessage:
								dataBrush = DebugBrush;
								break;
							case UniversalLogComponentTypes.Error:
								dataBrush = ErrorBrush;
								break;
							case UniversalLogComponentTypes.Message:
								dataBrush = MessageBrush;
								break;
							case UniversalLogComponentTypes.Warning:
								dataBrush = WarningBrush;
								break;
						} // switch

						// OnItemsRemoved rebuilds this exact text to find the entry, so both must
						// use the same format and arguments.
						Run leader = new Run();
						leader.Text = String.Format(msgFmt, component.TimeStamp, component.Type, component.Context, "");
						leader.Foreground = dataBrush;
						paragraph.Inlines.Add(leader);

						// Empty pieces are dropped, so words are rejoined with single spaces; text
						// gathers in pendingText and is flushed as one run when a link starts or
						// the last word arrives, with a leading space if this entry already has
						// content after its leader.
						string[] items = component.Message.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
						StringBuilder pendingText = new StringBuilder(component.Message.Length);
						bool piecing = false;
						
						int inlineCount = 0;

						int wordIndex = 0;
						foreach (string s in items)
						{
							if ((s.StartsWith("http://")) || (s.StartsWith("\"http://")))
							{
								if (pendingText.Length > 0)
								{
									Run run = new Run();
									if (inlineCount > 0)
									{
										run.Text = String.Format(" {0}", pendingText.ToString());
									}
									else
									{
										run.Text = String.Format("{0}", pendingText.ToString());
									}
									run.Foreground = dataBrush;
									paragraph.Inlines.Add(run);
									inlineCount += 1;
									pendingText.Clear();
								}
								if (s[0] == '"')
								{
									piecing = true;
									pendingText.Append(s);
								}
								else
								{
									Hyperlink hyperlink = new Hyperlink();
									if (inlineCount > 0)
									{
										paragraph.Inlines.Add(new Run(" "));
									}
									hyperlink.Inlines.Add(new Run(s));
									try
									{
										hyperlink.NavigateUri = new Uri(s);
										// A click passes the absolute URI to Process.Start and
										// marks the event handled so it stops routing.
										hyperlink.RequestNavigate += ((object z, RequestNavigateEventArgs e) =>
										{
											Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
											e.Handled = true;
										} );
										paragraph.Inlines.Add(hyperlink);
									}
									catch (UriFormatException)
									{
										// A word that new Uri rejects is shown as plain colored
										// text instead.
										Run run = new Run();
										if (inlineCount > 0)
										{
											run.Text = String.Format(" {0}", s);
										}
										else
										{
											run.Text = String.Format("{0}", s);
										}
										run.Foreground = dataBrush;
										paragraph.Inlines.Add(run);
									}
									inlineCount += 1;
								}
							}
							else
							{
								if (pendingText.Length == 0)
								{
									pendingText.Append(s);
								}
								else
								{
									pendingText.Append(" " + s);
								}
								if (wordIndex == (items.Length - 1))
								{
									Run run = new Run();
									if (inlineCount > 0)
									{
										run.Text = String.Format(" {0}", pendingText.ToString());
									}
									else
									{
										run.Text = String.Format("{0}", pendingText.ToString());
									}
									run.Foreground = dataBrush;
									paragraph.Inlines.Add(run);
									inlineCount += 1;
									pendingText.Clear();
								}
							}
							if ((piecing && s.EndsWith("\"")) || (piecing && wordIndex == (items.Length - 1)))
							{
								piecing = false;
								Hyperlink hyperlink = new Hyperlink();
								hyperlink.Inlines.Add(new Run(pendingText.ToString().Replace("\"", string.Empty).Replace(" ", "%20")));
								try
								{
									string uriString = pendingText.ToString().Replace("\"", string.Empty).Replace(" ", "%20");
									hyperlink.NavigateUri = new Uri(uriString);

									hyperlink.RequestNavigate += ((object z, RequestNavigateEventArgs e) => 
									{
										Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
										e.Handled = true;
									} );

									if (inlineCount > 0)
									{
										paragraph.Inlines.Add(new Run(" "));
									}
									paragraph.Inlines.Add(hyperlink);
								}
								catch (UriFormatException)
								{
									Run run = new Run();
									if (inlineCount > 0)
									{
										run.Text = String.Format(" {0}", pendingText.ToString());
									}
									else
									{
										run.Text = String.Format("{0}", pendingText.ToString());
									}
									run.Foreground = dataBrush;
									paragraph.Inlines.Add(run);
								}
								inlineCount += 1;
								pendingText.Clear();
							}
							wordIndex += 1;
						}
						// This LineBreak marks where OnItemsRemoved stops deleting.
						paragraph.Inlines.Add(new LineBreak());
					}
				}
			}
		}

		/// <summary>
		/// Matching uses only the leader text, so when two entries share time stamp, type and
		/// context, the first one in the paragraph goes; an item without a matching leader is
		/// ignored.
		/// </summary>
		private static void OnItemsRemoved(System.Collections.IList oldItems, Paragraph paragraph)
		{
			foreach (var oldItem in oldItems)
			{
				if (oldItem is UniversalLogComponentViewModel)
				{
					var component = oldItem as UniversalLogComponentViewModel;

					if (component.ComponentType != UniversalLogComponentTypes.Profiling)
					{

						string formattedMessage = String.Format(
								msgFmt,
								component.TimeStamp,
								component.Type,
								component.Context,
								"");

						Inline foundInline = null;
						foreach (Inline currentInline in paragraph.Inlines)
						{
							if (currentInline is Run && (currentInline as Run).Text == formattedMessage)
							{
								foundInline = currentInline;
								break;
							}
						}
						if (foundInline != null)
						{
							// Removes the leader and every inline after it up to and including its LineBreak.
							Inline currentInline = foundInline;
							while (currentInline != null)
							{
								// NextInline is read before Remove, while the inline is still in
								// the paragraph's chain.
								Inline followingInline = currentInline.NextInline;
								paragraph.Inlines.Remove(currentInline);
								if (currentInline is LineBreak)
									break;
								currentInline = followingInline;
							}
						}
					}
				}
			}
		}
	}
} // namespace LORVIVIO.UniversalLog.Controls
