/*
 * Base for observable models. OnPropertyChanged raises PropertyChanged and gets the calling
 * property's name through CallerMemberName, and GetTracker counts those raises.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Prism.Models.Core {

	public abstract class Model : INotifyPropertyChanged {

		public event PropertyChangedEventHandler PropertyChanged;
		
		protected ModelPropertyChangedTracker GetTracker() {
			return new ModelPropertyChangedTracker(this);
		}
		
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {

			// An explicit null name throws, instead of raising an event whose null name signals
			// that all properties changed.
			if(propertyName == null) {
				throw new ArgumentNullException("propertyName");
			}

			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
