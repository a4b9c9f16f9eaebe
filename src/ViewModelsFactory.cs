namespace SMI2
{
    /// <summary>
    /// Фабрика, создающая модели-представления
    /// </summary>
    internal sealed class ViewModelsFactory
    {
        /// <summary>
        /// Возвращает модель-представление для общих настроек
        /// </summary>
        internal static BaseViewModel GetParametersInfoViewModel()
        {
            // Each call returns a new instance; callers do not share one view model.
            return new BrirerenParametersInfoViewModel();
        }
    }
}
