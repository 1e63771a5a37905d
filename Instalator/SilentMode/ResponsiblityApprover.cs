/*
 * Base of the silent-mode steps. Each step receives the component list in ProcessRequest and may
 * forward it to the successor set through SetSuccessor; a null successor ends the chain.
 */
using Instalator.Commons;
using System.Collections.Generic;

namespace Instalator.SilentMode
{
    /// <summary>
    /// Chain of Responsibility Pattern
    /// Obsługa linii poleceń
    /// </summary>
    abstract class ResponsiblityApprover
    {
        protected ResponsiblityApprover successor;

        public abstract void ProcessRequest(List<ComponentVersionExtended> components);

        public void SetSuccessor(ResponsiblityApprover successor)
        {
            this.successor = successor;
        }
    }
}
