/*
 * Subclass of the WPF MultiBinding whose constructors take one to four child bindings and add them
 * to Bindings in argument order, so a multi-binding and its children can be created in a single
 * constructor call.
 */
using System.Windows.Data;

namespace Instalator.View.Behaviors
{
    internal class MultiBinding : System.Windows.Data.MultiBinding
    {
        public MultiBinding(BindingBase b1)
        {
            Bindings.Add(b1);

        }

        public MultiBinding(BindingBase b1, BindingBase b2)
        {
            Bindings.Add(b1);
            Bindings.Add(b2);

        }

        public MultiBinding(BindingBase b1, BindingBase b2, BindingBase b3)
        {
            Bindings.Add(b1);
            Bindings.Add(b2);
            Bindings.Add(b3);
        }

        public MultiBinding(BindingBase b1, BindingBase b2, BindingBase b3, BindingBase b4)
        {
            Bindings.Add(b1);
            Bindings.Add(b2);
            Bindings.Add(b3);
            Bindings.Add(b4);
        }
    }
}
