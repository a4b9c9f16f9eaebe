using System.Windows.Input;

namespace SMI2
{
    /// <summary>
    /// Представляет базовый тип элементов управления панели быстрого доступа
    /// </summary>
    public class ItemToolbar
    {
    }
    
    /// <summary>
    /// Расширяление стандартного элемента управления Button используемого на панеле быстрого доступа
    /// </summary>
    public class ToolbarButtonEx : ItemToolbar
    {
        public string ImageSmall { get; set; }
        public string ImageLarge { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public ICommand Command { get; set; }        
        public object CommandParameter { get; set; }
        

        /// <summary>
        /// commandParameter may be omitted and then stays null; all arguments are stored exactly as
        /// given, with no null checks or image loading.
        /// </summary>
        public ToolbarButtonEx(string imageSmall, string imageLarge, string title, string description, ICommand command, object commandParameter = null)
        {            
            ImageSmall = imageSmall;
            ImageLarge = imageLarge;
            Title = title;
            Description = description;
            Command = command;
            CommandParameter = commandParameter;
        }
    }

    /// <summary>
    /// Представляет вертикальный разделитель
    /// </summary>
    public class SeparatorEx : ItemToolbar
    {
    }
}
