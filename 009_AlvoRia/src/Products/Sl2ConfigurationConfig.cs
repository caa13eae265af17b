/*
 * Configuration settings bound to SL2, reading and writing parameters with MX2FamilyCommands, with
 * the SL2.xml resource, an SL2 storage directory, CanReplaceUnit set and the given style.
 */
using AlvoRia.Models.Products;
using AlvoRia.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConfiguration.Styles;
using System;
using System.Collections.Generic;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(DeviceConfigurationConfig), typeof(SL2))]
    public class Sl2ConfigurationConfig : DeviceConfigurationConfig
    {
        public Sl2ConfigurationConfig(ValviMexProStyle configStyle) 
        {
            this.Resource = "SL2.xml";
            this.LocalStorageDirectoryName = "SL2";
            // Unlike the other configuration classes here, this one lists two factory default
            // options, typed as Enum so the list can hold values of any enum type.
            this.FactoryDefaultOptions = new List<Enum>()
            {
                MX2FamilyCommands.FactoryDefaultSetting.EN81_21_Eng,
                MX2FamilyCommands.FactoryDefaultSetting.EN81_21_Fra,
            };
            this.CanReplaceUnit = true;
            this.CreateReadParameterCommand = MX2FamilyCommands.ReadParameter;
            this.CreateWriteParameterCommand = MX2FamilyCommands.WriteParameter;

            this.ConfigStyle = configStyle;
        }
    }
}
