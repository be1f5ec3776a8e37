/*
 * Counts the PropertyChanged events of one model from construction until Dispose, which
 * unsubscribes and resets the count to zero.
 */
using System;
using System.ComponentModel;

namespace Prism.Models.Core {

	public sealed class ModelPropertyChangedTracker : IDisposable {

		private readonly Model model;
		private int changeCount;

		public int ChangeCount {
			get {
				return this.changeCount;
			}
		}

		internal ModelPropertyChangedTracker(Model model) {
			this.model = model;
			// The model's event now holds this tracker, so the tracker keeps counting and stays
			// reachable until Dispose runs.
			this.model.PropertyChanged += this.OnPropertyChanged;
		}

		public void Dispose() {
			this.model.PropertyChanged -= this.OnPropertyChanged;
			// After Dispose, ChangeCount reads 0 and stays there, because no handler is attached
			// any more.
			this.changeCount = 0;
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
			this.changeCount++;
		}
	}

}
