/*
 * Base class that raises PropertyChanged with a name read from a lambda's member expression
 * instead of a string; for example, NotifyPropertyChanged(() => Name) raises "Name".
 */
using System;
using System.ComponentModel;

namespace IxneVia.Client.Core.UserControls
{
    public class NotifiableObject : INotifyPropertyChanged
    {
        #region NotifyPropertyChange

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged<TProperty>(System.Linq.Expressions.Expression<Func<TProperty>> property)
        {
            var lambda = (System.Linq.Expressions.LambdaExpression)property;

            System.Linq.Expressions.MemberExpression memberExpression;
            // The body is a UnaryExpression when the member access is wrapped in a conversion, for
            // example a value-type property passed with TProperty as object. In that case the
            // member sits in the Operand.
            if (lambda.Body is System.Linq.Expressions.UnaryExpression)
            {
                System.Linq.Expressions.UnaryExpression unaryExpression = (System.Linq.Expressions.UnaryExpression)lambda.Body;
                memberExpression = (System.Linq.Expressions.MemberExpression)unaryExpression.Operand;
            }
            else
            {
                memberExpression = (System.Linq.Expressions.MemberExpression)lambda.Body;
            }

            OnPropertyChanged(memberExpression.Member.Name);
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Raising is skipped when nothing has subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
