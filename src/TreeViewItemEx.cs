using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using SMI2.Properties;

namespace SMI2
{
    /// <summary>
    /// Представляет расширяемый элемент для TreeView
    /// </summary>
    [Serializable]
    public class TreeViewItemEx : INotifyPropertyChanged
    {
        private bool isSelected;
        
        /// <summary>
        /// Возвращает заголовок
        /// </summary>
        public string Title { get; set; }
        
        /// <summary>
        /// Возвращает текстовое описание
        /// </summary>
        public string Description { get; set; }
        
        /// <summary>
        /// Возвращает коллекцию дочерних элементов
        /// </summary>
        public List<TreeViewItemEx> Children { get; private set; }
        
        /// <summary>
        /// Возвращает данные объекта
        /// </summary>
        public object Tag { get; set; }
        
        /// <summary>
        /// Возвращает гиперссылку на экземпляр группы аппарата для чтения
        /// </summary>
        public string HyperlinkRead { get; private set; }
        
        /// <summary>
        /// Возвращает гиперссылку на экземпляр группы аппарата для записи
        /// </summary>
        public string HyperlinkWrite { get; private set; }
        
        /// <summary>
        /// Возвращает команду для считывания экземпляра группы аппарата
        /// </summary>
        public ICommand CommandRead { get; set; }
        
        /// <summary>
        /// Возвращает команду для записи экземпляра группы аппарата
        /// </summary>
        public ICommand CommandWrite { get; set; }
        
        /// <summary>
        /// Возвращает объект передаваемый в качестве параметра команды
        /// </summary>
        public object CommandParameter { get; set; }
        
        /// <summary>
        /// Изменяет состояние выбранности элемента. Дубликат TreeViewItem.IsSelected.
        /// </summary>
        public bool IsSelected
        {   
            get { return isSelected; }

            // The notification is raised on every assignment, even when the value is unchanged, so
            // bound views refresh each time.
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        
        /// <summary>
        /// Возвращает путь к иконке
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// Конструктор создает экземпляр TreeViewItemEx.
        /// </summary>
        /// <param name="title">Заголовок элемента</param>
        /// <param name="tag">Данные для элемента</param>
        /// <param name="description">Описание элемента</param>
        /// <param name="image">Путь к картинке элемента</param>
        /// <param name="linkText">Текст гиперссылки</param>
        /// <param name="parameter">Параметр команд</param>
        public TreeViewItemEx(string title, object tag, string description, string image, string linkText, object parameter)
        {
            Title = title;
            Tag = tag;
            Description = description;
            Image = image;
            // Both link captions are fixed here from resource prefixes plus a space. A null
            // linkText concatenates as empty, leaving a trailing space.
            HyperlinkRead = Resources.String61 + " " + linkText;
            HyperlinkWrite = Resources.String62 + " " + linkText;
			// CommandRead and CommandWrite are not set here; this single parameter is shared by
			// both.
			CommandParameter = parameter;
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Public so that other code can raise a change notification for any property name on this
        /// item.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
			// The delegate is copied first, so a handler removed between the null check and the
			// call cannot cause a NullReferenceException.
			var handler = PropertyChanged;
			if(handler != null) handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
