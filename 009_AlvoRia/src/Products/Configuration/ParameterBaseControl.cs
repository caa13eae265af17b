using System;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;
using ValviMex.Localization;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConfiguration.Configuration;
using AlvoRia.Services.DeviceConfiguration.Styles;

namespace AlvoRia.Products.Configuration
{
    /// <summary>
    /// Base for all parameter controls. It loads from XML attributes, resolves bound values, and
    /// converts between the value and the ValviMex and CANopen message bytes.
    /// </summary>
    public abstract class ParameterBaseControl : ConfigurationItem
    {
        //bool if it is demo device
        [XmlIgnore]
        protected bool IsDemoDevice;

        //Attribute for the Terms 
        [XmlAttribute("Terms")] public abstract string Terms { get; set; }

        //Exports the value as an XML string

        [XmlIgnore] public abstract string XmlExportValue { get; }

        //Gets or sets the a object that should be used for exporting the value of the control in json format.
        [XmlIgnore] public abstract object JsonExportValue { get; }
        [XmlIgnore] public abstract string EditText { get; }
        [XmlIgnore] public abstract string ListText { get; }
        public abstract bool SetValue(object value);
        public abstract bool SetValueFromMessageValviMexProStyle(byte[] messageData);
        public abstract bool SetValueFromMessageCanOpenStyle(byte[] messageData);
        public abstract byte[] GetBytesForValviMexProStyleWriteParameterMessage();
        public abstract byte[] GetBytesForCanOpenStyleWriteParameterMessage();
        public abstract void SetDefaultValue();

        //attribute for the name
        [XmlAttribute("Name")] public string name { get; set; }
        //Attribute for the name if it is an ConfigurationItem
        [XmlIgnore] public string Name { get => WizardName ?? name; set => name = value; }

        /// <summary>
        /// When set, replaces the XML name in Name and in ToString.
        /// </summary>
        public string WizardName { get; set; }

        //attribute for a description for the ConfigItem
        [XmlAttribute("Description")] public string Description { get; set; }

        //attribute for an icon to identify the control/Item
        [XmlAttribute("Icon")] public string Icon { get; set; }

        [XmlIgnore] public bool IsVisible { get; set; } = true;

        //Attribute for the parameter Id that it contains
        [XmlAttribute("Paramid")] public int ParameterId { get; set; }

        //Attribute for a demo value that will only come up when using demo device
        [XmlAttribute("DemoValue")] public string DemoValue { get; set; }

        //attribute for the index as a BUS address
        [XmlAttribute("Index")] public byte? Index { get; set; }

        //attribute for CANDataType which is shown in CAN-Open protocol
        [XmlAttribute("CANDataType")] public AlvoRia.Services.DeviceConfiguration.Configuration.CANDataType? CANDataType { get; set; }

        private bool _readOnly;
        //attribute for ReadOnly which states if the user is changeable to set the value
        [XmlAttribute("Readonly")]
        public bool ReadOnly
        {
            get => _readOnly;
            set => SetProperty(ref _readOnly, value);
        }

        //gets or sets the initial value for ReadOnly
        [XmlIgnore] public bool InitialReadOnly { get; protected set; }

        //gets or sets the response parameter Id for the read back
        [XmlIgnore] public string ResponseParameterId { get; set; }
        //gets or sets the read parameter command for either ValviMex or CAN-Open
        [XmlIgnore] public ReadParameterCommand readParameterCommand { get; set; }

        //string of response exception
        [XmlIgnore] public string ResponseException { get; set; }

        //gets or sets the response to read indexes when responded back
        [XmlIgnore] public byte? ResponseIndex { get; set; }

        //attribute for lock which states the value has already been set and cannot be set again
        [XmlAttribute] public bool Locked { get; set; }

        //Attribute for the value of the paramater control based on either number or boolean
        [XmlAttribute("Value")] public string XmlValue { get; set; }

        //error if any for setting the value of the control
        [XmlIgnore] public string ErrorText { get; protected set; }

        //localizer used for strings
        [XmlIgnore] protected ILocalizer localizer;

        //Initialization method for ConfigurationItem
        public override void Initialize(object bindContext, ConfigurationHandler configurationHandler, GroupControl parent,
                               Configuration configuration)
        {
            base.Initialize(bindContext, configurationHandler, parent, configuration);
            // The localizer must be assigned before SoftReset and the bind-context assignment,
            // because their error texts use it.
            this.localizer = configurationHandler.localizer;
            this.IsDemoDevice = configurationHandler.Device.DeviceInfo.IsDemoDevice;
            Synchronized = Synchronized.Pending;
            // Captured before SoftReset, which skips the XML value when the control started
            // read-only.
            InitialReadOnly = ReadOnly;
            this.SoftReset();
            SetValueFromBindObjectProperty(bindContext);
            // ParameterId is changed in place, so every further call to Initialize shifts it
            // again.
            if (configurationHandler.ConfigStyle is CanOpenStyle)
                ShiftIndexIntoParameterId();
        }

        //Shifts the bits for index as BUS address
        public void ShiftIndexIntoParameterId()
        {
            byte index = Index ?? 0x00;
            // With Paramid 0x2001 and Index 0x03 the id becomes 0x200103. With no Index it becomes
            // 0x200100.
            ParameterId = ParameterId << 8 | index;
        }

        //sets the value of the control from the bind object passed in
        private void SetValueFromBindObjectProperty(object bindContext)
        {
            // An XmlValue of the form "{Name}" reads that property from the bind context. Other
            // values are left to SoftReset, and an unknown property is ignored.
            if (bindContext == null || string.IsNullOrEmpty(XmlValue))
                return;

            if (XmlValue[0] == '{' && XmlValue[XmlValue.Length - 1] == '}')
            {
                string Prop = XmlValue.Substring(1, XmlValue.Length - 2);
                PropertyInfo prop = bindContext.GetType().GetRuntimeProperty(Prop);
                if (prop != null)
                {
                    this.SetValue(prop.GetValue(bindContext));
                }
            }
        }

        /// <summary>
        /// Resets the value to the value given in the xml, unless the control was initially read-only
        /// </summary>
        public virtual void SoftReset()
        {
            // The XML text goes through SetValue(object), so each control parses it its own way.
            if (XmlValue != null && !InitialReadOnly)
                SetValue(XmlValue);
        }

        //Returns the value of the parameter control as an xml element in the form of a control
        public override XElement GetXmlElement()
        {
            return GetXmlElement(ParameterId, XmlExportValue);
        }

        public static XElement GetXmlElement(int parameterId, string xmlExportValue)
        {
            // Produces, for example, <Parameter Paramid="12" Value="300" />. Under CANopen,
            // Paramid is the shifted id.
            return new XElement("Parameter",
                new XAttribute("Paramid", parameterId),
                new XAttribute("Value", xmlExportValue));
        }

        //Returns a string value of what the ParameterBaseControl is representing
        public override string ToString()
        {
            // The CANopen form is chosen whenever CANDataType is set, whatever style the device
            // uses.
            string data = CANDataType != null
                ? BitConverter.ToString(GetBytesForCanOpenStyleWriteParameterMessage())
                : BitConverter.ToString(GetBytesForValviMexProStyleWriteParameterMessage());

            return $"{{{Name}, ParameterId: {ParameterId}, ListText: {ListText}, ReadOnly: {ReadOnly}, Sync: {Synchronized}, Data: [{data}], Type: {GetType()}}}";
        }
    }
}
