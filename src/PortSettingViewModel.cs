/*
 * Backs the port settings dialog. The constructor copies the main window device's port settings
 * into the shared parameter list as strings and exposes the port-setting subset. On OK,
 * SetParametersToDevice parses those strings back into the device, saves the parameters as binary
 * data under the current user's registry key, and closes the dialog only on success; parse errors
 * are shown in a message box and leave the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO;
using SMI2.Properties;

namespace SMI2
{
    /// <summary>
    /// Представляет модель представления окна настройки порта
    /// </summary>
    class PortSettingViewModel : BaseViewModel
    {
		public ICommand CommandOk { get; private set; }
		public ICommand CommandCancel { get; private set; }
		
    	public List<Parameter> Parameters { get; private set; }
    	
        public PortSettingViewModel()
        {
			// Assumes the application's main window is a MainWindow; otherwise the cast yields
			// null and the next line throws.
			var mainWindow = Application.Current.MainWindow as MainWindow;
			var mainViewModel = mainWindow.ViewModel;
			
			CommandOk = new BaseCommand(param => OnOk(mainViewModel));
			CommandCancel = new BaseCommand(param => OnRequestClose());
			
			var device = mainViewModel.Device;
			var parameterList = mainViewModel.ParameterList;
			
			parameterList["_port"].Value = device.PortName;
			parameterList["_bps"].Value = device.BaudRate.ToString(CultureInfo.InvariantCulture);
			parameterList["_len"].Value = device.DataBits.ToString(CultureInfo.InvariantCulture);
			// Enum values are stored as text that SetParametersToDevice later reads back with
			// Enum.Parse.
			parameterList["_prty"].Value = Parameter.ValueFromEnum(device.Parity, typeof(System.IO.Ports.Parity));
			parameterList["_sbit"].Value = Parameter.ValueFromEnum(device.StopBits, typeof(System.IO.Ports.StopBits));
			parameterList["_addr"].Value = device.AddressDevice.ToString(CultureInfo.InvariantCulture);

        	this.Parameters = new List<Parameter>(parameterList.GetPortSettingParameters());
        }
        
		private void OnOk(MainWindowViewModel mainViewModel)
        {
			if(SetParametersToDevice(mainViewModel, this.Parameters))
				OnRequestClose();
        }
		

		/// <summary>
		/// Помещает параметры в устройство
		/// </summary>
		/// <param name="mainViewModel">Модель предоставления</param>
		internal static bool SetParametersToDevice(MainWindowViewModel mainViewModel, System.Collections.IList parameters)
		{
		    try
		    {
		        var device = mainViewModel.Device;
		        var parameterList = mainViewModel.ParameterList;
		                            
		        // Values are read from the main view model's parameter list, not from the
		        // parameters argument, which is only serialized below.
		        device.PortName = parameterList["_port"].Value;
		        // int.Parse uses the current culture; text such as "9600" parses, empty text
		        // throws FormatException and values beyond Int32 throw OverflowException, both
		        // caught below.
		        device.BaudRate = int.Parse(parameterList["_bps"].Value);
		        device.DataBits = int.Parse(parameterList["_len"].Value);
		        device.Parity = (System.IO.Ports.Parity)Enum.Parse(typeof(System.IO.Ports.Parity), parameterList["_prty"].Value);
		        device.StopBits = (System.IO.Ports.StopBits)Enum.Parse(typeof(System.IO.Ports.StopBits), parameterList["_sbit"].Value);
		        device.AddressDevice = int.Parse(parameterList["_addr"].Value);

		        using (var stream = new MemoryStream())
		        {
		            SMI2.Parameters.SaveAsBinaryData(stream, parameters);

		            const string path = @"Software\Jalmenex\Configurator SMI2";
		            // Registry.SetValue needs a full key path, so the HKEY_CURRENT_USER root name
		            // is combined with the subkey; the key is created if absent.
		            Registry.SetValue(Path.Combine(Microsoft.Win32.Registry.CurrentUser.Name, path), "PortSetting", stream.ToArray(), RegistryValueKind.Binary);
		        }

		        return true;
		    }
		    catch (ArgumentException ex)
		    {
		        // ArgumentException also covers an Enum.Parse name that matches no member;
		        // exception types not caught here propagate to the caller.
		        MessageBoxEx.Show(ex.Message, Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
		    }
		    catch (OverflowException ex)
		    {
		        MessageBoxEx.Show(ex.Message, Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
		    }
		    catch (FormatException ex)
		    {
		        MessageBoxEx.Show(ex.Message, Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
		    }

		    return false;
		}
    }    
}
