/*
 * Base for view models. It raises PropertyChanged with a property name taken from a lambda such as
 * () => Parameters. It offers a RequestClose event for whoever owns the view. The public Dispose
 * calls the overridable Dispose(bool) at most once.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace SMI2
{
    /// <summary>
    /// Базовый класс модели представления
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Fields

        // Флаг, является ли класс освобожденным или нет
        private bool disposed = false;

        #endregion



        #region Events

        public event EventHandler RequestClose;
        protected void OnRequestClose()
        {
            if (RequestClose != null)
                RequestClose(this, EventArgs.Empty);
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged<T>(Expression<Func<T>> action)
        {
            OnPropertyChanged(GetPropertyName(action));
        }
        /// <summary>
        /// Получить имя свойства, переданного лямбда выражением, без FieldInfo
        /// </summary>
        private static string GetPropertyName<T>(Expression<Func<T>> action)
        {
            // The lambda body must be a plain member access, so () => SelectedParameter gives
            // "SelectedParameter". Any other body, such as a method call, fails this cast with
            // InvalidCastException.
            return ((MemberExpression)action.Body).Member.Name;
        }
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Виртуальный метод для освобождения ресурсов
        /// </summary>
        protected virtual void Dispose(bool disposing)
        { }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Освободить ресурсы
        /// </summary>
        public void Dispose()
        {
            // Repeat calls return here, so Dispose(true) runs once per instance. The flag is set
            // only after Dispose(true) returns, so if it throws, a later call runs it again.
            if (this.disposed)
            {
                return;
            }
            this.Dispose(true);
            this.disposed = true;
        }

        #endregion
    }
}
