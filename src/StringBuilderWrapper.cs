/*
 * Accumulates indented progress text for display and raises a Text change notification after each
 * append or clear. Appends are moved onto the application's UI thread, and a lock guards the
 * builder so that Text can be read from any thread.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows;
using System.Threading;

namespace DanceWizard
{
  public class StringBuilderWrapper : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;
    protected void Notify(string propertyName)
    {
      if (this.PropertyChanged != null)
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    private readonly object Lock;
    private const int IndentSpaceCount = 6;

    private System.Text.StringBuilder __Builder;

    private int __IndentLevel;

    public StringBuilderWrapper()
    {
      this.Lock = new object();
      this.__Builder = new System.Text.StringBuilder();
      this.__IndentLevel = 0;
    }

    #region Add Text

    public void AppendLine(String text)
    {
      // Calls from other threads are re-run synchronously through the dispatcher, so the caller
      // waits and PropertyChanged fires on the UI thread.
      if (Application.Current.Dispatcher.CheckAccess())
      {
        lock (this.Lock)
        {
          // Each indent level adds six spaces; for example, level 2 puts twelve spaces before the
          // text.
          this.__Builder.AppendLine ("".PadLeft(this.__IndentLevel * IndentSpaceCount) + text);

          Notify("Text");
        }
      }
      else
        Application.Current.Dispatcher.Invoke(new Action(() => this.AppendLine(text)));
    }

    #endregion

    #region Indenting

    public void Indent()
    {
      this.__IndentLevel++;
    }

    public void Unindent()
    {
      // The level never drops below zero, so an extra Unindent is ignored.
      if (this.__IndentLevel > 0)
        this.__IndentLevel--;
    }

    public void ResetIndent()
    {
      this.__IndentLevel = 0;
    }
    #endregion

    #region Accessing

    public String Text
    {
      get
      {
        string result;

        lock (this.Lock)
        {
          result = this.__Builder.ToString();
        }

        return result;
      }
    }

    public void Clear()
    {
      lock (this.Lock)
      {
        this.__Builder.Clear();

        Notify("Text");
      }
    }
    #endregion
  }
}
