/*
 * Base class for the bindable models: implements INotifyPropertyChanged and lets subclasses raise
 * PropertyChanged once per given name, in order.
 */
using System.ComponentModel;


namespace Evritor.CommonServices
{
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        /// <summary>
        ///     Event notified when one of the properties of the INotifyPropertyChanged interface have a PropertyChangedEventArgs
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Call this method with the property names of the properties that you want the UI to be notified about.
        /// </summary>
        protected virtual void Notify(params string[] properties)
        {
            if (PropertyChanged != null)
            {
                foreach (var property in properties)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }

        /// <summary>
        /// Wraps the name in a one-element array so single-name calls reach the same loop; with no
        /// subscribers, nothing is raised.
        /// </summary>
        protected virtual void Notify(string propertyName)
        {
            Notify(new string[] { propertyName });
        }



        #endregion
    }
}
