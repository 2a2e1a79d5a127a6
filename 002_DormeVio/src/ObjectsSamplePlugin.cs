/*
 * Exported through MEF as an IDataPlugin, this component receives the IObjectsRepository from the
 * host through its importing constructor. It keeps the repository in a field and also places it in
 * AbcEnv. Its IObserver callbacks for organisation units do nothing.
 */
using System;
using System.ComponentModel.Composition;
using Ascon.Pilot.SDK;
using Ascon.Pilot.Bim.SDK.ModelViewer;

namespace DormeVio
{
    [Export(typeof(IDataPlugin))]
    public class ObjectsSamplePlugin : IDataPlugin, IObserver<IOrganisationUnit>
    {
        readonly IObjectsRepository _repository;
        private readonly IModelViewer _modelViewer;

        [ImportingConstructor]
        public ObjectsSamplePlugin(IObjectsRepository repository)
        {
            // переменная _repository инициализируется экземпляром IObjectsRepository
            
            _repository = repository;
            // Stored in AbcEnv as well, so code that has no reference to this plugin instance can
            // reach the repository.
            AbcEnv.repository = repository;

        }

        public void OnNext(IOrganisationUnit value)
        {
        }

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
        

        
    }

}
