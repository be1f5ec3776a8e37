/*
 * Holds named byte-array keys in an observable model and wipes them on disposal by overwriting
 * every byte with zero before clearing and dropping the dictionary.
 */
using Prism.Models.Core;
using System;
using System.Collections.Generic;

namespace Prism.Models
{
    public class SecureEnclave : Model, IDisposable
    {
        private bool disposed;
        private Dictionary<string, byte[]> keys;

        public SecureEnclave()
        {
        }

        public Dictionary<string, byte[]> Keys
        {
            get
            {
                // Created on first read, so this never returns null, even after Dispose.
                if (this.keys == null)
                {
                    this.keys = new Dictionary<string, byte[]>();
                }
                return this.keys;
            }
            set
            {
                if (this.keys != value)
                {
                    this.keys = value;
                    this.OnPropertyChanged("Keys");
                }
            }
        }

        public void Dispose()
        {
            if (!this.disposed)
            {
                // Flagged first so that a second Dispose does nothing.
                this.disposed = true;
                if (keys != null)
                {
                    // Zero out the sensitive data.
                    foreach (KeyValuePair<string, byte[]> pair in keys)
                    {
                        byte[] data = pair.Value;
                        for (int i = 0; i < data.Length; i++)
                        {
                            data[i] = 0;
                        }
                    }

                    this.keys.Clear();
                    this.keys = null;
                }
            }
        }

        public bool Merge(SecureEnclave update)
        {
            using (ModelPropertyChangedTracker tracker = this.GetTracker())
            {
                // Takes the update's dictionary itself, not a copy, so both enclaves share the
                // same arrays and disposing either one zeroes them. The setter reports a change
                // only when the reference differs.
                this.Keys = update.Keys;
                return tracker.ChangeCount > 0;
            }
        }
    }
}
