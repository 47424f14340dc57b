/*
 * Base INotifyPropertyChanged implementation that always raises PropertyChanged on the WPF
 * application's dispatcher thread, calling handlers directly when already there and otherwise
 * blocking through Dispatcher.Invoke until they finish. The expression overloads turn a lambda
 * such as () => IsBusy into the property name, rejecting anything that is not an instance property
 * access.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.ComponentModel;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected ViewModelBase()
        {
        }

        protected void InvokeUI(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers nothing is raised or dispatched.
            if (PropertyChanged != null)
            {
                Action action = delegate
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                };

                // Dispatch UI update to main thread
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    // Dispatcher.Invoke is synchronous, so a background caller waits until
                    // handlers have run on the UI thread.
                    InvokeUI(action);
                }
            }
        }

        protected void OnPropertyChanged(Expression<Func<object>> expression)
        {
            OnPropertyChanged(GetPropertyName(expression));
        }

        protected string GetPropertyName(Expression<Func<object>> expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            MemberExpression body;

            // A value-type property returned as object is wrapped in a Convert node, e.g. () =>
            // IsBusy, so the member access is taken from its operand.
            if (expression.Body is UnaryExpression)
            {
                // enables Nullable return types when no explicit cast is provided
                var unaryExpression = (UnaryExpression)expression.Body;
                body = unaryExpression.Operand as MemberExpression;
            }
            else
            {
                body = expression.Body as MemberExpression;
            }

            if (body == null)
                throw new ArgumentException("The expression is not a member access expression", "expression");

            var property = body.Member as PropertyInfo;
            if (property == null)
                throw new ArgumentException(
                    "The member access expression does not access a property",
                    "expression");

            // Passing true also accepts non-public getters.
            var getMethod = property.GetGetMethod(true);
            if (getMethod.IsStatic)
                throw new ArgumentException("The referenced property is a static property", "expression");

            return body.Member.Name;
        }
    }
}
