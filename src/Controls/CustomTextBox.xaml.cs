using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace DanceWizard.Controls
{
	/// <summary>
	/// Interaction logic for CustomTextBox.xaml.
	/// </summary>
	// Hard-learned lesson: This is so sensitive of an implementation, DO NOT use the default UserControl generator
	// in Visual Studio. It will generate a window layout properties (WidthAndHeight, LeftAndTop...)
	// and the usercontrol itself will NOT RENDER at all in a large/complex window.
	public partial class CustomTextBox : UserControl
	{
		#region Attributes

		#region Text
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata(null));

		[Description("Text to display."), Category("CustomTextBox"), DefaultValue(null)]
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
		#endregion Text
		#region PromptText
		public static readonly DependencyProperty PromptTextProperty = DependencyProperty.Register("PromptText", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata(null));
		[Description("Prompt text to display."), Category("CustomTextBox"), DefaultValue(null)]
		public string PromptText
		{
			get { return (string)GetValue(PromptTextProperty); }
			set { SetValue(PromptTextProperty, value); }
		}
		#endregion PromptText
		#region TextAlignment
		public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(CustomTextBox), new UIPropertyMetadata(TextAlignment.Left));
		[Description("Prompt text to display."), Category("CustomTextBox"), DefaultValue(null)]
		public TextAlignment TextAlignment
		{
			get { return (TextAlignment)GetValue(TextAlignmentProperty); }
			set { SetValue(TextAlignmentProperty, value); }
		}
		#endregion TextAlignment
		#region MaxLength
		public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(CustomTextBox), new UIPropertyMetadata(0));
		[Description("Maximum text length allowed."), Category("CustomTextBox"), DefaultValue(0)]
		public int MaxLength
		{
			get { return (int)GetValue(MaxLengthProperty); }
			set { SetValue(MaxLengthProperty, value); }
		}
		#endregion MaxLength
		#region Padding
		public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(CustomTextBox), new UIPropertyMetadata(new Thickness(0.0)));
		[Description("Internal padding."), Category("CustomTextBox"), DefaultValue("0")]
		public Thickness Padding
		{
			get { return (Thickness)GetValue(PaddingProperty); }
			set { SetValue(PaddingProperty, value); }
		}
		#endregion Padding
		#region Margin
		public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(CustomTextBox), new UIPropertyMetadata(new Thickness(0.0)));
		[Description("Margin."), Category("CustomTextBox"), DefaultValue("0")]
		public Thickness Margin
		{
			get { return (Thickness)GetValue(MarginProperty); }
			set { SetValue(MarginProperty, value); }
		}
		#endregion Margin
		#region BorderThickness
		public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(CustomTextBox), new UIPropertyMetadata(new Thickness(1.0)));
		[Description("Border thickness."), Category("CustomTextBox"), DefaultValue("1")]
		public Thickness BorderThickness
		{
			get { return (Thickness)GetValue(BorderThicknessProperty); }
			set { SetValue(BorderThicknessProperty, value); }
		}
		#endregion BorderThickness
		#region BorderBrush
		public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(CustomTextBox), new PropertyMetadata(null, BorderBrushChangedCallback));
		[Description("Border brush."), Category("CustomTextBox"), DefaultValue(null)]
		public Brush BorderBrush
		{
			get { return (Brush)GetValue(BorderBrushProperty); }
			set { SetValue(BorderBrushProperty, value); }
		}
		// https://groups.google.com/forum/?_escaped_fragment_=msg/wpf-disciples/izd_u47mHjo/0P0iOJwvWbYJ#!msg/wpf-disciples/izd_u47mHjo/0P0iOJwvWbYJ
		protected static void BorderBrushChangedCallback(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			// A null brush is ignored, so the inner TextBox keeps the last brush it was given.
			if (e.NewValue != null)
			{
				(target as CustomTextBox).PART_Text.BorderBrush = (Brush)e.NewValue;
			}
		}
		#endregion BorderBrush


		//Length of the typed search term to begin filtering
		public static readonly DependencyProperty MinimumSearchLengthProperty = DependencyProperty.Register("MinimumSearchLength", typeof(int), typeof(CustomTextBox), new UIPropertyMetadata(3));
		[Description("Length of the search string that triggers filtering."), Category("CustomTextBox"), DefaultValue(0)]
		public int MinimumSearchLength
		{
			get { return (int)GetValue(MinimumSearchLengthProperty); }
			set { SetValue(MinimumSearchLengthProperty, value); }
		}

		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<string>), typeof(CustomTextBox), new PropertyMetadata(null, ItemsSourceChangedCallback));
		public ObservableCollection<string> ItemsSource
		{
			get
			{
				return (ObservableCollection<string>)GetValue(ItemsSourceProperty);
			}
			set
			{
				SetValue(ItemsSourceProperty, value);
			}
		}

		protected static void ItemsSourceChangedCallback(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			(target as CustomTextBox).ItemsSourceChanged(e.NewValue);
		}

		private void ItemsSourceChanged(object newValue)
		{
			// Detach from the old view before swapping sources so handlers are never subscribed
			// twice. Key handling is re-attached only when the new source yields a view, so
			// without an ItemsSource the text box never opens the popup.
			if (collectionViewSource.View is not null)
			{
				PART_Text.PreviewKeyDown -= PART_Text_PreviewKeyDown;
				PART_Text.PreviewKeyUp -= PART_Text_PreviewKeyUp;

				collectionViewSource.View.CollectionChanged -= ItemsSource_CollectionChanged;
			}

			collectionViewSource.Source = (ObservableCollection<string>)newValue;
			selectionPopupListView.ItemsSource = collectionViewSource.View;

			RefreshFilter();

			if (collectionViewSource.View is not null)
			{
				PART_Text.PreviewKeyDown += PART_Text_PreviewKeyDown;
				PART_Text.PreviewKeyUp += PART_Text_PreviewKeyUp;

				collectionViewSource.View.CollectionChanged += ItemsSource_CollectionChanged;
			}
		}

		private void ItemsSource_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
		}

		#endregion Attributes

		#region Operations - (filtered combo box implementation)

		CollectionViewSource collectionViewSource;
		Popup selectionPopupWindow;
		ListView selectionPopupListView;
		Brush originalTextBackground;

		string oldFilter = string.Empty;
		string currentFilter = string.Empty;
		/// <summary>
		/// Number of items that passed the filter at the last refresh; bounds Down navigation in
		/// the list.
		/// </summary>
		int filteredCount = 0;
		/// <summary>
		/// -1 until the user picks an item from the list.
		/// </summary>
		int lastSelectedIndex = -1;

		public CustomTextBox()
		{
			InitializeComponent();

			// Capture the background before UpdatePromptVisibility runs, since with empty Text it
			// swaps in Transparent and the original brush would otherwise be lost for restoring
			// later.
			originalTextBackground = PART_Text.Background;
			UpdatePromptVisibility();

			collectionViewSource = new CollectionViewSource();
			//Use the Filter event of the CollectionViewSource to decide whether or not an item should be filtered
			collectionViewSource.Filter += CollectionFilter;
			//SelectionPopup contains the ListView.  The source of the ListView is set to the (filtered) view of the CollectionViewSource
			selectionPopupListView = new ListView();
			// Source is not set yet, so this View is null; ItemsSourceChanged assigns the real
			// view once ItemsSource is set.
			selectionPopupListView.ItemsSource = collectionViewSource.View;
			selectionPopupListView.SelectionMode = SelectionMode.Single;
			// Mouse up, not SelectionChanged, commits an item, so arrowing through the list never
			// rewrites the text.
			selectionPopupListView.MouseLeftButtonUp += SelectionPopupListView_SelectionChanged;
			selectionPopupListView.PreviewKeyDown += SelectionPopupListView_PreviewKeyDown;
			//Create the Popup
			selectionPopupWindow = new Popup();
			// The popup closes by itself when the user clicks outside it.
			selectionPopupWindow.StaysOpen = false;
			selectionPopupWindow.Focusable = false;
			//Set the contents of the popup.
			selectionPopupWindow.Child = selectionPopupListView;
		}

		private void PART_Text_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			//the keyup event should contain the old filter
			oldFilter = Text;

			if (e.Key == Key.Tab)
			{
				HidePopup();
			}
		}

		private void PART_Text_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			//if the user pushes the down arrow, pop up the list box and highlight the first item
			if ((e.Key == Key.Down))
			{
				if (selectionPopupWindow.IsFocused == false)
				{
					// Reopening with Down restores the item picked last time; lastSelectedIndex is
					// an index into the filtered view as it was when picked.
					if (lastSelectedIndex < 0)
					{
						selectionPopupListView.SelectedIndex = 0;
					}
					else
					{
						selectionPopupListView.SelectedIndex = lastSelectedIndex;
					}
					selectionPopupListView.ScrollIntoView(selectionPopupListView.SelectedItem);
				}
				ShowPopup(true);
				e.Handled = true;
			}
			//Hide the popup box on tabs, enter, or escape
			else if ((e.Key == Key.Tab) || (e.Key == Key.Return) || (e.Key == Key.Escape))
			{
				HidePopup();
			}
			else
			{
				if (oldFilter != Text)
				{
					currentFilter = Text;
					//Only refresh the filter if deletion/backspacing reduces the character count below the minimum search length otherwise you stop filtering.
					//Note we also have to add Delete to the if() because the filter is stale if it contains highlighted characters (as delete will
					//remove the highlighted characters, and backspace not).
					//As such we can't even just put in a not delete and not backspace condition.
					if ((Text.Length == 0) || (Text.Length < MinimumSearchLength) == false)
					{
						RefreshFilter();
						//if there are filtered results:
						if (filteredCount > 0)
						{
							//select the first item as the user types
							if (selectionPopupWindow.IsFocused == false)
							{
								selectionPopupListView.SelectedIndex = 0;
								selectionPopupListView.ScrollIntoView(selectionPopupListView.SelectedItem);
							}
							//show the list of options
							//(but not if the user is hitting DEL or BACKSPACE)
							if ((e.Key != Key.Delete) && (e.Key != Key.Back))
							{
								// Opened without focus so the user keeps typing in the text box.
								ShowPopup(false);
							}
						}
						else //no filtered results
						{
							HidePopup();
						}
					}
				}
			}
		}

		/// <summary>
		/// Since the CustomTextBox is a UserControl wrapping a TextBox, any property of the UserControl must be exposed and plumbed into the TextBox.
		/// So this watches UserControl property changes and uses that to set the PromptText's visibility accordingly.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			if (e.Property == TextProperty)
			{
				UpdatePromptVisibility();
			}

			base.OnPropertyChanged(e);
		}

		private void UpdatePromptVisibility()
		{
			// Both null and empty Text show the prompt.
			if (Text?.Length > 0)
			{
				PART_PromptText.Visibility = Visibility.Hidden;

				// Restore the original background
				PART_Text.Background = originalTextBackground;
			}
			else
			{
				PART_PromptText.Visibility = Visibility.Visible;

				// Avoid drawing over the prompt text
				PART_Text.Background = Brushes.Transparent;
			}
		}

		/// <summary>
		/// Handles the keypress event when the selection popup window has focus.
		/// Moves the selected item and updates the text box as the option is selected.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SelectionPopupListView_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			//if the user hits the Down key, move the selected index (but only as far as all the down for the full list of items)
			if (e.Key == Key.Down)
			{
				// Clamped to the last filtered item. With filteredCount 5, index 4 stays at 4.
				// With filteredCount 0 this yields -1, which clears the selection.
				selectionPopupListView.SelectedIndex = Math.Min(selectionPopupListView.SelectedIndex + 1, filteredCount - 1);
				selectionPopupListView.ScrollIntoView(selectionPopupListView.SelectedItem);
				e.Handled = true;
			}
			//if the user hits the Up key, move the selected index (but only as far as 0)
			else if (e.Key == Key.Up)
			{
				// Clamped at 0, so Up from no selection (-1) or from 0 lands on the first item.
				selectionPopupListView.SelectedIndex = Math.Max(selectionPopupListView.SelectedIndex - 1, 0);
				selectionPopupListView.ScrollIntoView(selectionPopupListView.SelectedItem);
				e.Handled = true;
			}
			//if the user hits the Enter key, rewrite the Text property using the user selected item and close the popup
			else if ((e.Key == Key.Enter) || (e.Key == Key.Return) || (e.Key == Key.Tab))
			{
				// Not marked handled, so the key keeps routing after the selection is applied.
				ListItemSelected();
				HidePopup();
			}
			//Hide the popup
			else if (e.Key == Key.Escape)
			{
				HidePopup();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Handles a user mouse-left-button-event in the selection popup window
		/// Updates the text box as the option is selected.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SelectionPopupListView_SelectionChanged(object sender, RoutedEventArgs e)
		{
			ListItemSelected();
		}

		private void ListItemSelected()
		{
			if (selectionPopupListView.SelectedItem is not null)
			{
				PART_Text.Text = (string)selectionPopupListView.SelectedItem;
				PART_Text.SelectionStart = Text.Length;
				PART_Text.SelectionLength = 0;
				// Text was just set from the list, so the next key up must not treat that change
				// as typing and refilter.
				oldFilter = this.Text;
				lastSelectedIndex = selectionPopupListView.SelectedIndex;
				// currentFilter is not touched here; it only decides whether any filtering
				// applies, while the match itself uses Text.
				RefreshFilter();
			}
			HidePopup();
		}

		/// <summary>
		/// Shows the popup window
		/// </summary>
		/// <param name="focus">Whether to focus the selectionPopupWindow or not</param>
		private void ShowPopup(bool focus)
		{
			if ((selectionPopupWindow.IsOpen == false))
			{
				selectionPopupWindow.IsOpen = true;
			}

			if (focus)
			{
				if (selectionPopupListView.SelectedIndex < 0)
					selectionPopupListView.SelectedIndex = 0;
				// Focus moves into the list so Up, Down, Enter and Escape reach
				// SelectionPopupListView_PreviewKeyDown.
				selectionPopupListView.Focus();
			}
		}

		/// <summary>
		/// Hides the popup window
		/// </summary>
		private void HidePopup()
		{
			selectionPopupWindow.IsOpen = false;
			// Returns focus to the text box so typing continues after the list closes.
			PART_Text.Focus();
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			// Size and placement are reapplied on every render so the popup follows the control's
			// current size; a box 24 high allows a list up to 360.
			selectionPopupWindow.Width = ActualWidth;
			selectionPopupWindow.MaxHeight = ActualHeight * 15;
			selectionPopupWindow.PlacementTarget = this;
			selectionPopupWindow.Placement = PlacementMode.Bottom;
			base.OnRender(drawingContext);
		}

		private void RefreshFilter()
		{
			// Without an ItemsSource, filteredCount keeps its value from the last refresh.
			if (ItemsSource != null)
			{
				collectionViewSource.View.Refresh();
				// filteredCount is updated only when the view is a ListCollectionView.
				if (collectionViewSource.View is ListCollectionView view)
				{
					filteredCount = view.Count;
				}
			}
		}

		private void CollectionFilter(object sender, FilterEventArgs e)
		{
			// Rejected by default, so null and non-string items never appear in the list.
			e.Accepted = false;
			//item, the bound "item" is a string
			if ((e.Item is not null) && (e.Item is string))
			{
				if (currentFilter.Length > 0)
				{
					//e.Item contains the string we add into ItemsSource (that is, the Option we type in)
					string s = e.Item as string;
					//the filter - if the item contains the Text property as a substring
					if (Utility.ContainsAsSubstring(s, Text))
					{
						//add it to our filter results
						e.Accepted = true;
					}
				}
				else //filter is zero length (i.e. an empty filter).  So add it to the results.
				{
					// An empty filter accepts every string item.
					e.Accepted = true;
				}
			}
		}

		#endregion Operations - (filtered combo box implementation)
	}
}
