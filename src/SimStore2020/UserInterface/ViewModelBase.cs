/*
 * Base for the window view models that raises PropertyChanged by name, taken either as a string or
 * from a lambda reading the property.
 */
using System;
using System.Linq.Expressions;
using System.ComponentModel;

namespace SimStore.SimStore2020.UserInterface
{
  public class ViewModelBase : INotifyPropertyChanged, IDisposable 
  {
    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged(string propertyName)
    {
      if (this.PropertyChanged != null)
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public void OnPropertyChanged<TProperty>(
      Expression<Func<TProperty>> property)
    {

      var lambda = (LambdaExpression)property;
      MemberExpression memberExpression;


      // A conversion wrapper is unwrapped first; e.g. () => ConnectSuccess yields
      // "ConnectSuccess", and a body that is not a member access throws InvalidCastException.
      if (lambda.Body is UnaryExpression)
      {
        var unaryExpression = (UnaryExpression)lambda.Body;
        memberExpression = (MemberExpression)unaryExpression.Operand;
      }
      else
      {
        memberExpression = (MemberExpression)lambda.Body;
      }

      OnPropertyChanged(memberExpression.Member.Name);
    }


    public virtual void Dispose()
    {
    }


  }

  
}
