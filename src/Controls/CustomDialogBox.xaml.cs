/*
 * Builds a modal message window with up to three text lines, an optional check box, an optional
 * list and up to four buttons, and reports which button closed it. Every public constructor chains
 * to the protected one, which hides each optional part and installs an OK/Cancel layout, then sets
 * the caption, texts, check box and requested layout. SetButtonLayout tags each used button with
 * its choice and the shared ButtonCommand, and records it in ChoiceToButtonMap so the
 * DefaultChoice button gets focus after rendering. A click runs ButtonSelected, which stores the
 * choice, optionally saves the list columns and closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DanceWizard.Controls
{
    public partial class CustomDialogBox : Window
    {
        /// <summary>
        /// Stays Cancel unless a button is clicked, so closing the window any other way, even in an
        /// OK-only layout, reports Cancel.
        /// </summary>
        public CustomDialogChoice Choice { get; set; }
        /// <summary>
        /// Selects which button gets focus after rendering; each SetButtonLayout call overwrites
        /// it.
        /// </summary>
        public CustomDialogChoice DefaultChoice { get; set; }
        /// <summary>
        /// One command shared by all buttons; its parameter is the clicked button itself, and it
        /// can always execute.
        /// </summary>
        public OperationCommand ButtonCommand { get; private set; }

        private Visibility __ListVisibility;
        /// <summary>
        /// Writes straight to PART_ListView as well as the field, so it can only be set after
        /// InitializeComponent has created that element.
        /// </summary>
        public Visibility ListVisibility
        {
            get { return this.__ListVisibility; }
            set
            {
                this.__ListVisibility = value;
                this.PART_ListView.Visibility = value;
            }
        }

        /// <summary>
        /// When true, ButtonSelected saves the list's column layout before closing.
        /// </summary>
        public bool ListSaveColumnLayout { get; private set; }
        public string ListColumnLayout { get; set; }
        public ObservableCollection<CustomListViewSortDescription> ListDefaultColumnSort { get; private set; }
        public ObservableCollection<CustomListViewColumn> ListColumnCollection { get; private set; }
        public IEnumerable<object> ListSourceCollection { get; private set; }

        private Visibility __CheckBoxVisibility;
        public Visibility CheckBoxVisibility
        {
            get { return this.__CheckBoxVisibility; }
            set
            {
                this.__CheckBoxVisibility = value;
                this.PART_CheckBox.Visibility = value;
            }
        }

        public string CheckBoxDescription { get; private set; }
        public bool CheckBoxIsChecked { get; set; }

        /// <summary>
        /// Creates the collections with empty defaults, then builds the markup elements; every
        /// PART_ member used below exists only after InitializeComponent.
        /// </summary>
        protected CustomDialogBox()
        {
            this.ChoiceToButtonMap = new Dictionary<CustomDialogChoice, Button>();

            this.ListColumnLayout = "";
            this.ListDefaultColumnSort = new ObservableCollection<CustomListViewSortDescription>();
            this.ListColumnCollection = new ObservableCollection<CustomListViewColumn>();
            this.ListSourceCollection = new List<object>();

            this.InitializeComponent();
            // Bindings in the window's markup resolve against this object's own properties.
            this.DataContext = this;

            this.ContentRendered += new EventHandler(CustomDialogBox_ContentRendered);

            // Passing null collapses each text line, so a constructor that omits text2 or text3
            // shows only the lines it sets.
            this.SetMessageText(this.PART_Text1, null);
            this.SetMessageText(this.PART_Text2, null);
            this.SetMessageText(this.PART_Text3, null);

            this.ListVisibility = Visibility.Collapsed;
            this.CheckBoxVisibility = Visibility.Collapsed;

            this.DefaultChoice = CustomDialogChoice.Cancel;
            this.Choice = CustomDialogChoice.Cancel;

            this.ButtonCommand = new OperationCommand(o => ButtonSelected(o), o => true);

            // Installs OK/Cancel so a window built here alone has working buttons; each public
            // constructor replaces it with its own layout as its last step.
            this.SetButtonLayout(CustomDialogButton.OKCancel);
        }

        public CustomDialogBox(string caption, CustomDialogButton buttonLayout, string text1, string text2, string text3, string checkBoxDescription, bool checkBoxIsChecked)
            : this()
        {
            // A null, empty or whitespace caption leaves the current title in place.
            if (!String.IsNullOrWhiteSpace(caption))
            {
                this.Title = caption;
            }

            SetMessageText(this.PART_Text1, text1);
            SetMessageText(this.PART_Text2, text2);
            SetMessageText(this.PART_Text3, text3);

            SetCheckBoxInfo(checkBoxDescription, checkBoxIsChecked);

            this.SetButtonLayout(buttonLayout);
        }

        public CustomDialogBox(string caption, CustomDialogButton buttonLayout, string text1, string text2, string checkBoxDescription, bool checkBoxIsChecked)
            : this()
        {
            if (!String.IsNullOrWhiteSpace(caption))
            {
                this.Title = caption;
            }

            SetMessageText(this.PART_Text1, text1);
            SetMessageText(this.PART_Text2, text2);

            SetCheckBoxInfo(checkBoxDescription, checkBoxIsChecked);

            this.SetButtonLayout(buttonLayout);
        }

        public CustomDialogBox(string caption, CustomDialogButton buttonLayout, string text1, string checkBoxDescription, bool checkBoxIsChecked)
            : this()
        {
            if (!String.IsNullOrWhiteSpace(caption))
            {
                this.Title = caption;
            }

            SetMessageText(this.PART_Text1, text1);

            SetCheckBoxInfo(checkBoxDescription, checkBoxIsChecked);

            this.SetButtonLayout(buttonLayout);
        }

        public CustomDialogBox(string caption, CustomDialogButton buttonLayout, string text1, string text2, string text3)
            : this()
        {
            if (!String.IsNullOrWhiteSpace(caption))
            {
                this.Title = caption;
            }

            SetMessageText(this.PART_Text1, text1);
            SetMessageText(this.PART_Text2, text2);
            SetMessageText(this.PART_Text3, text3);

            this.SetButtonLayout(buttonLayout);
        }

        public CustomDialogBox(string caption, CustomDialogButton buttonLayout, string text1, string text2)
            : this()
        {
            if (!String.IsNullOrWhiteSpace(caption))
            {
                this.Title = caption;
            }

            SetMessageText(this.PART_Text1, text1);
            SetMessageText(this.PART_Text2, text2);

            this.SetButtonLayout(buttonLayout);
        }

        public CustomDialogBox(string caption, CustomDialogButton buttonLayout, string text1)
            : this()
        {
            if (!String.IsNullOrWhiteSpace(caption))
            {
                this.Title = caption;
            }

            SetMessageText(this.PART_Text1, text1);

            this.SetButtonLayout(buttonLayout);
        }

        /// <summary>
        /// A null description hides the check box; an empty string still shows it.
        /// </summary>
        public void SetCheckBoxInfo(string checkBoxDescription, bool checkBoxIsChecked)
        {
            this.CheckBoxDescription = checkBoxDescription;
            this.CheckBoxIsChecked = checkBoxIsChecked;
            this.CheckBoxVisibility = (checkBoxDescription == null) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Also makes the list visible; nothing in this method hides it again.
        /// </summary>
        public void SetDisplayListInfo(string columnLayout, ObservableCollection<CustomListViewColumn> columnCollection, IEnumerable<object> collection, bool saveColumnLayout)
        {
            this.ListColumnLayout = columnLayout;
            this.ListColumnCollection = columnCollection;
            this.ListSourceCollection = collection;
            this.ListSaveColumnLayout = saveColumnLayout;
            
            this.ListVisibility = Visibility.Visible;
        }

        public void SetDisplayListDefaultSort(ObservableCollection<CustomListViewSortDescription> defaultColumnSort)
        {
            this.ListDefaultColumnSort = defaultColumnSort;
        }

        /// <summary>
        /// Only null collapses a line; an empty string keeps it visible with no text.
        /// </summary>
        public void SetMessageText(TextBlock textPart, string text)
        {
            if (text != null)
            {
                textPart.Text = text;
                textPart.Visibility = Visibility.Visible;
            }
            else
            {
                textPart.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Replaces all inline content of the target with the given TextBlock, so formatted text
        /// can be shown instead of a plain string; null collapses the target.
        /// </summary>
        public void SetMessageTextBlock(TextBlock textPart, TextBlock text)
        {
            if (text != null)
            {
                textPart.Inlines.Clear();
                textPart.Inlines.Add(text);
                textPart.Visibility = Visibility.Visible;
            }
            else
            {
                textPart.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Buttons are filled from the right: Button4 is used in every layout and unused
        /// lower-numbered buttons collapse, so a two-choice layout occupies Button3 and Button4. An
        /// underscore in a caption marks the access key, e.g. "O_K" is reached with Alt+K. A layout
        /// value not listed here leaves the previous buttons and DefaultChoice in place.
        /// </summary>
        protected void SetButtonLayout(CustomDialogButton layout)
        {
            switch (layout)
            {
                case CustomDialogButton.OK:
                    {
                        this.SetButton(this.PART_Button1, null, CustomDialogChoice.None);
                        this.SetButton(this.PART_Button2, null, CustomDialogChoice.None);
                        this.SetButton(this.PART_Button3, null, CustomDialogChoice.None);
                        this.SetButton(this.PART_Button4, "O_K", CustomDialogChoice.OK);

                        this.DefaultChoice = CustomDialogChoice.OK;

                        break;
                    }
                case CustomDialogButton.OKCancel:
                    {
                        this.SetButton(this.PART_Button1, null, CustomDialogChoice.None);
                        this.SetButton(this.PART_Button2, null, CustomDialogChoice.None);
                        this.SetButton(this.PART_Button3, "O_K", CustomDialogChoice.OK);
                        this.SetButton(this.PART_Button4, "Cancel", CustomDialogChoice.Cancel);

                        this.DefaultChoice = CustomDialogChoice.Cancel;

                        break;
                    }
                case CustomDialogButton.YesNo:
                    {
                        this.SetButton(this.PART_Button1, null, CustomDialogChoice.None);
                        this.SetButton(this.PART_Button2, null, CustomDialogChoice.None);
                        this.SetButton(this.PART_Button3, "_Yes", CustomDialogChoice.Yes);
                        this.SetButton(this.PART_Button4, "_No", CustomDialogChoice.No);

                        this.DefaultChoice = CustomDialogChoice.No;

                        break;
                    }
                case CustomDialogButton.YesNoCancel:
                    {
                        this.SetButton(this.PART_Button1, null, CustomDialogChoice.None);
                        this.SetButton(this.PART_Button2, "_Yes", CustomDialogChoice.Yes);
                        this.SetButton(this.PART_Button3, "_No", CustomDialogChoice.No);
                        this.SetButton(this.PART_Button4, "Cancel", CustomDialogChoice.Cancel);

                        this.DefaultChoice = CustomDialogChoice.Cancel;

                        break;
                    }
                case CustomDialogButton.YesNoSkipCancel:
                    {
                        this.SetButton(this.PART_Button1, "_Yes", CustomDialogChoice.Yes);
                        this.SetButton(this.PART_Button2, "_No", CustomDialogChoice.No);
                        this.SetButton(this.PART_Button3, "_Skip", CustomDialogChoice.Skip);
                        this.SetButton(this.PART_Button4, "Cancel", CustomDialogChoice.Cancel);

                        this.DefaultChoice = CustomDialogChoice.Cancel;

                        break;
                    }
                case CustomDialogButton.SaveDontSave:
                    {
                        this.SetButton(this.PART_Button1, null, CustomDialogChoice.None);
                        this.SetButton(this.PART_Button2, null, CustomDialogChoice.None);
                        this.SetButton(this.PART_Button3, "_Save", CustomDialogChoice.Save);
                        this.SetButton(this.PART_Button4, "Do_n't Save", CustomDialogChoice.DontSave);

                        this.DefaultChoice = CustomDialogChoice.DontSave;

                        break;
                    }
                case CustomDialogButton.SaveDontSaveCancel:
                    {
                        this.SetButton(this.PART_Button1, null, CustomDialogChoice.None);
                        this.SetButton(this.PART_Button2, "_Save", CustomDialogChoice.Save);
                        this.SetButton(this.PART_Button3, "Do_n't Save", CustomDialogChoice.DontSave);
                        this.SetButton(this.PART_Button4, "Cancel", CustomDialogChoice.Cancel);

                        this.DefaultChoice = CustomDialogChoice.Cancel;

                        break;
                    }
                case CustomDialogButton.EmailNowOK:
                    {
                        this.SetButton(this.PART_Button1, null, CustomDialogChoice.None);
                        this.SetButton(this.PART_Button2, null, CustomDialogChoice.None);
                        this.SetButton(this.PART_Button3, "E_mail Now", CustomDialogChoice.EmailNow);
                        this.SetButton(this.PART_Button4, "O_K", CustomDialogChoice.OK);

                        this.DefaultChoice = CustomDialogChoice.OK;

                        break;
                    }
                case CustomDialogButton.CopyMoveCancel:
                    {
                        this.SetButton(this.PART_Button1, null, CustomDialogChoice.None);
                        this.SetButton(this.PART_Button2, "_Copy", CustomDialogChoice.Copy);
                        this.SetButton(this.PART_Button3, "_Move", CustomDialogChoice.Move);
                        this.SetButton(this.PART_Button4, "Cancel", CustomDialogChoice.Cancel);

                        this.DefaultChoice = CustomDialogChoice.Cancel;

                        break;
                    }

                case CustomDialogButton.RegisterLicenseOK:
                    {
                        this.SetButton(this.PART_Button1, null, CustomDialogChoice.None);
                        this.SetButton(this.PART_Button2, null, CustomDialogChoice.None);
                        this.SetButton(this.PART_Button3, "Register License", CustomDialogChoice.RegisterLicense);
                        this.SetButton(this.PART_Button4, "O_K", CustomDialogChoice.OK);

                        // Unlike the other layouts that offer OK, this one focuses Register
                        // License rather than OK.
                        this.DefaultChoice = CustomDialogChoice.RegisterLicense;

                        break;
                    }
            }
        }

        /// <summary>
        /// Entries are overwritten per choice but never removed, so those from the constructor's
        /// OK/Cancel layout remain after another layout is set; each layout maps its own
        /// DefaultChoice, so the focus lookup still finds a button of the current layout.
        /// </summary>
        Dictionary<CustomDialogChoice, Button> ChoiceToButtonMap;
        private void SetButton(Button button, string caption, CustomDialogChoice choice)
        {
            // None collapses the slot; nothing else on that button is changed.
            if (choice != CustomDialogChoice.None)
            {
                this.ChoiceToButtonMap[choice] = button;
                button.Visibility = Visibility.Visible;
                button.Content = caption;
                // Tag carries the choice and CommandParameter the button itself, so ButtonSelected
                // can read the choice back from whichever button was clicked.
                button.Tag = choice;
                button.Command = this.ButtonCommand;
                button.CommandParameter = button;
            }
            else
            {
                button.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs after the window content has been rendered; a DefaultChoice with no mapped button
        /// leaves focus where it is.
        /// </summary>
        private void CustomDialogBox_ContentRendered(object sender, EventArgs e)
        {
            Button defaultButton;
            if (this.ChoiceToButtonMap.TryGetValue(this.DefaultChoice, out defaultButton))
            {
                defaultButton.Focus();
            }
        }

        private void ButtonSelected(object source)
        {
            Button button = (source as Button);
            this.Choice = (CustomDialogChoice)button.Tag;
            // Column layout is saved only on a button click; closing the window by other means
            // skips it.
            if (this.ListSaveColumnLayout)
            {
                this.PART_ListView.SaveColumnLayout();
            }
            this.Close();
        }

        /// <summary>
        /// Optional arguments feed the seven-parameter constructor, where null texts and a null
        /// check box description stay hidden. Only the choice is returned; to read
        /// CheckBoxIsChecked, construct the dialog and call the instance ShowDialog instead.
        /// </summary>
        public static CustomDialogChoice ShowDialog(string caption, CustomDialogButton buttonLayout, string text1 = null, string text2 = null, string text3 = null, string checkBoxDescription = null, bool checkBoxIsChecked = false)
        {
            CustomDialogBox dialog = new CustomDialogBox(caption, buttonLayout, text1, text2, text3, checkBoxDescription, checkBoxIsChecked);

            dialog.ShowDialog();
            return dialog.Choice;
        }

        /// <summary>
        /// Hides the base ShowDialog so an application-wide override cursor, such as a wait cursor
        /// set by the caller, is cleared while the dialog is open and put back after it closes.
        /// </summary>
        public new bool? ShowDialog()
        {
            Cursor oldCursor = Mouse.OverrideCursor;

            Mouse.OverrideCursor = null;
            bool? result = base.ShowDialog();
            Mouse.OverrideCursor = oldCursor;

            return result;
        }
    }
}
