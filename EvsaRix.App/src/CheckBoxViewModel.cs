/*
 * Holds three boolean flags for data binding. Each setter stores a new value and raises
 * PropertyChanged with that property's name, but only when the value actually differs from the one
 * already held.
 */
using System.ComponentModel;

namespace EvsaRix.App
{
	public class CheckBoxViewModel : INotifyPropertyChanged
	{
		bool email;
		bool terms;
		bool repeat;

		public bool Email
		{
			get { return email; }
			set
			{
				if (email != value)
				{
					email = value;
					OnPropertyChanged(nameof(Email));
				}
			}
		}
		public bool Terms
		{
			get { return terms; }
			set
			{
				if (terms != value)
				{
					terms = value;
					OnPropertyChanged(nameof(Terms));
				}
			}
		}

		public bool Repeat
		{
			get { return repeat; }
			set
			{
				if (repeat != value)
				{
					repeat = value;
					OnPropertyChanged(nameof(Repeat));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copying the event to a local keeps the null check and the call on the same delegate,
			// even if a subscriber detaches in between.
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
