/*
 * Per-product settings for device configuration: factory-default options, a style, flags, and
 * resource and storage folder names. It also holds delegates that build the serial commands for
 * entering and leaving a mode, a factory reset, and reading or writing one parameter.
 */
using System;
using System.Collections.Generic;
using AlvoRia.ComInterfaces;
using AlvoRia.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration.Styles;
using CommonSerialDataCommands = AlvoRia.Products.CommonSerialDataCommands;

namespace AlvoRia.Services.DeviceConfiguration
{
    public class DeviceConfigurationConfig
    {
        [Obsolete("This is temporary, for backwards compatibility")]
        public ConfigurationHandler ConfigurationHandler { get; set; }

        public List<Enum> FactoryDefaultOptions { get; set; }
        public ConfigStyle ConfigStyle { get; set; }
        public bool CanReplaceUnit { get; set; }
        public string Resource { get; set; }
        public string LocalStorageDirectoryName { get; set; }

        public Func<SerialDataCommand> CreateFactoryDefaultCommand { get; set; }
        public Func<CommonSerialDataCommands.PasswordEntryCommand> CreateEnterModeCommand { get; set; }
        public Func<SerialDataCommand> CreateExitModeCommand { get; set; }
        /// <summary>
        /// Takes the parameter control and returns the command that reads it;
        /// CreateWriteParameterCommand does the same for writing.
        /// </summary>
        public Func<ParameterBaseControl, CommonSerialDataCommands.ReadParameterCommand> CreateReadParameterCommand { get; set; }
        public Func<ParameterBaseControl, CommonSerialDataCommands.WriteParameterCommand> CreateWriteParameterCommand { get; set; }
    }
}
