/*
 * Builds an IHasKeyboardProcessingStrategy from a delegate that maps one key event to the events
 * the forms should process. The wrapper adds one rule: a null result becomes an empty sequence, so
 * callers can always enumerate it. A null delegate is accepted here but throws
 * NullReferenceException on the first GetActualEvents.
 */
using System;
using System.Collections.Generic;
using Android.Views;

namespace Alnotor.CompactForms
{
    public static class KeyboardProcessingStrategy
    {
        public static IHasKeyboardProcessingStrategy Create(Func<KeyEvent, IEnumerable<KeyEvent>> process)
        {
            return new DelegateStrategy(process);
        }

        private sealed class DelegateStrategy : IHasKeyboardProcessingStrategy
        {
            private readonly Func<KeyEvent, IEnumerable<KeyEvent>> _process;

            public DelegateStrategy(Func<KeyEvent, IEnumerable<KeyEvent>> process)
            {
                _process = process;
            }

            public IEnumerable<KeyEvent> GetActualEvents(KeyEvent e)
            {
                // Returning null from the delegate swallows the key, the same as returning an
                // empty sequence.
                return _process(e) ?? new KeyEvent[0];
            }
        }
    }
}
