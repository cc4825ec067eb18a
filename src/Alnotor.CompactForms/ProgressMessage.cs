/*
 * Wraps an AlertDialog that shows a fixed text, optionally with a clamped percentage, and doubles
 * as a confirmation dialog built by ConfirmCancel. Show builds a fresh dialog on the UI path each
 * time, and Hide dismisses it. The _hidden flag lets a Hide that comes before the queued Show stop
 * that dialog from appearing. Setting ProgressValue or Indeterminate updates the open dialog's
 * message, or only the stored value when no dialog is open.
 */
using System;
using System.Collections.Generic;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Alnotor.CompactForms
{
    /// <summary>A dialog with a text and a progress percentage; also a confirmation with OK (and Cancel) actions.</summary>
    public class ProgressMessage
    {
        private readonly string _text;
        private readonly bool _closable;
        private readonly bool _showCancelButton;
        private readonly string _cancelText;
        private readonly Action _cancelCallback;
        /// <summary>
        /// Run in the order they were added when OK of a confirmation is clicked.
        /// </summary>
        private readonly List<Action> _afterOk = new List<Action>();
        private string _title;
        private string _okText;
        private bool _confirm;
        private AlertDialog _dialog;
        private int _progressValue;
        private bool _indeterminate = true;
        private bool _hidden;

        public ProgressMessage(string text, bool closable, bool showCancelButton = false, string cancelText = null, Action cancelCallback = null)
        {
            _text = text;
            _closable = closable;
            _showCancelButton = showCancelButton;
            _cancelText = cancelText;
            _cancelCallback = cancelCallback;
        }

        public static ProgressMessage ConfirmCancel(string title, string message, string okText, string cancelText, bool closeOnOk)
        {
            // A confirmation is never closable by Back or an outside tap; its Cancel button
            // appears only when cancelText is given, and it has no callback.
            return new ProgressMessage(message, false, !string.IsNullOrEmpty(cancelText), cancelText)
            {
                _title = title,
                _okText = string.IsNullOrEmpty(okText) ? LR.Get("OK") : okText,
                _confirm = true
            };
        }

        public void AddAfterOkAction(Action action)
        {
            if (action != null)
                _afterOk.Add(action);
        }

        public bool Indeterminate
        {
            get { return _indeterminate; }
            set
            {
                _indeterminate = value;
                UpdateMessage();
            }
        }

        public int ProgressValue
        {
            get { return _progressValue; }
            set
            {
                // Clamped to 0–100, so 150 shows as 100 and -5 as 0; the percentage appears only
                // when neither Indeterminate nor confirmation is set.
                _progressValue = Math.Max(0, Math.Min(100, value));
                UpdateMessage();
            }
        }

        public void Show()
        {
            _hidden = false;
            FormStack.InvokeIfNeeded(() =>
            {
                // Skipped when Hide ran after Show was called but before this block ran.
                if (_hidden)
                    return;
                var builder = new AlertDialog.Builder(FormStack.OwnerForm ?? Common.ActiveContext);
                if (!string.IsNullOrEmpty(_title))
                    builder.SetTitle(_title);
                builder.SetMessage(MessageText());
                // Only closable, non-confirmation messages can be dismissed by Back.
                builder.SetCancelable(_closable && !_confirm);
                if (_confirm)
                {
                    builder.SetPositiveButton(_okText, (s, e) =>
                    {
                        // The dialog closes itself on click; clearing the field keeps later Hide
                        // calls and message updates off it.
                        _dialog = null;
                        foreach (Action action in _afterOk)
                            action();
                    });
                }
                if (_showCancelButton)
                {
                    builder.SetNegativeButton(string.IsNullOrEmpty(_cancelText) ? LR.Get("Cancel") : _cancelText, (s, e) =>
                    {
                        _dialog = null;
                        _cancelCallback?.Invoke();
                    });
                }
                _dialog = builder.Create();
                _dialog.Show();
            }, false);
        }

        public void Hide()
        {
            _hidden = true;
            FormStack.InvokeIfNeeded(() =>
            {
                _dialog?.Dismiss();
                _dialog = null;
            }, false);
        }

        private string MessageText()
        {
            if (_confirm || _indeterminate)
                return _text;
            // Example: the text "Loading" at 42 gives "Loading 42%".
            return _text + " " + _progressValue + "%";
        }

        private void UpdateMessage()
        {
            FormStack.InvokeIfNeeded(() => _dialog?.SetMessage(MessageText()), false);
        }
    }
}
