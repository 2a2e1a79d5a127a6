/*
 * Passes to a callback only the data object, from an observed stream of Pilot data objects, whose
 * Id matches the given Guid. Stream errors are shown in a message box.
 */
using System;
using Ascon.Pilot.SDK;

namespace DormeVio
{
    public class DataObjectObserver : IObserver<IDataObject>
    {
        private readonly Guid _id;
        private readonly Action<IDataObject> _onFound;

        public DataObjectObserver(Guid id, Action<IDataObject> onFound)
        {
            _id = id;
            _onFound = onFound;
        }

        public void OnNext(IDataObject d)
        {
            if (d.Id != _id)
                return;

            _onFound(d);
        }

        public void OnError(Exception ex) { System.Windows.Forms.MessageBox.Show(ex.ToString()); }

        public void OnCompleted() { }
    }
}
