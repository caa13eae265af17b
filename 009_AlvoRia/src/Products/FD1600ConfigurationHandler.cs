/*
 * Sets up how an FD1600 device's configuration screen reacts to its named parameters. It registers
 * callbacks on controls such as MAIN_MODE, NUMBER_OF_FLOORS, the eight INPUT_MAP controls and the
 * floor name controls. Each callback looks up the rules for the currently selected MAIN_MODE in
 * MainModeRulesDict. Those rules decide which trunk groups, floor groups and input maps are
 * editable or removed. Changing main mode, floor count or BINARY_0_IS_FIRST_FLOOR clamps the floor
 * count, writes it if it was reset, then rewrites and writes all eight input maps. A numeric floor
 * label renumbers the floors after it and sets their sound files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using static AlvoRia.Products.FD1600;
using ValviMex.Localization;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceSoundIndexFileSystem;
using AlvoRia.Services.IO;
using AlvoRia.Services.Settings;
using AlvoRia.Services.User;
using Unity;
using static AlvoRia.Products.FD1600Commands;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(ConfigurationHandler), typeof(FD1600))]
    public class FD1600ConfigurationHandler : ConfigurationHandler
    {
        /// <summary>
        /// Values are cast straight from the MAIN_MODE option value, so they must match those
        /// option numbers; a value with no key in MainModeRulesDict makes the dictionary lookup
        /// throw KeyNotFoundException.
        /// </summary>
        public enum MainMode
        {
            Normal = 2,
            Decimal_1_8 = 3,
            Decimal_9_16 = 4,
            Binary = 5,
            Gray = 6,
            CANEncoder = 7,
            ExternalPositionCan = 8,
            ExternalPositionBle = 9
        }

        /// <summary>
        /// Per-mode limits and behaviour. Properties a dictionary entry does not set keep the
        /// defaults here: floors 1 to 32, default 10, no disabled trunk groups, no bin0 or arrows,
        /// and the default input-map actions.
        /// </summary>
        private class MainModeRules
        {
            public uint MinFloor { get; set; } = 1;
            public uint MaxFloor { get; set; } = 32;

            public uint DefaultNumberOfFloors { get; set; } = 10;

            public List<string> DisabledTrunkGroups { get; set; }

            public bool IsBin0Enabled { get; set; } = false;

            public bool IsGenerateArrowsEnabled { get; set; } = false;

            /// <summary>
            /// Both delegates receive the control, the 1-based input number, the floor count and
            /// the bin0 flag. RewriteInputMap and the INPUT_MAP fixed setup are what call them.
            /// </summary>
            public Action<OptionsControl, int, uint, bool> SetInputMapEnabled { get; set; } = InputMapEnabledAction_Default;
            public Action<OptionsControl, int, uint, bool> SetInputMapValue { get; set; } = InputMapSetValueAction_Default;

            /// <summary>
            /// Resets an out-of-range floor count to the mode default and returns true so the
            /// caller knows to write it. Example: switching to Decimal_9_16 with 5 floors sets 16
            /// and returns true, while 10 floors stays unchanged and returns false.
            /// </summary>
            public bool GetNewNumberOfFloors(NumericControl numberOfFloors)
            {
                if ((numberOfFloors.Value < MinFloor) || (numberOfFloors.Value > MaxFloor))
                {
                    numberOfFloors.SetValue((ulong)DefaultNumberOfFloors);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// A null list enables every trunk group, as for CANEncoder; otherwise a group is
            /// disabled when its Id is listed.
            /// </summary>
            public void SetTrunkGroupEnabled(GroupControl group)
            {
                if (DisabledTrunkGroups == null)
                {
                    group.Enabled = true;
                    return;
                }

                group.Enabled = !DisabledTrunkGroups.Contains(group.Id);
            }
        }

        /// <summary>
        /// Input maps are numbered INPUT_MAP_1 to INPUT_MAP_8; SetupInputMapShow relies on this
        /// count staying a single digit.
        /// </summary>
        private const int NumberOfInputs = 8;


        private FD1600 _fd1600;

        /// <summary>
        /// Normal pins the floor count to exactly 1 and disables three groups. Binary and Gray
        /// share the same binary actions and are the only modes that allow bin0. CANEncoder and the
        /// external-position modes keep the default input-map actions (value 0, editable) and allow
        /// arrow generation.
        /// </summary>
        private Dictionary<MainMode, MainModeRules> MainModeRulesDict = new Dictionary<MainMode, MainModeRules>
        {
            { MainMode.Normal,          new MainModeRules { MinFloor=1, MaxFloor=1, DefaultNumberOfFloors=1, DisabledTrunkGroups=new List<string>{ "ALL_UNITS_GROUP", "ENCODER_GROUP", "FLOORS_GROUP" }}},
            { MainMode.Decimal_1_8,     new MainModeRules { MinFloor=1, MaxFloor=8, DefaultNumberOfFloors=8, DisabledTrunkGroups=new List<string>{ "ENCODER_GROUP" }, SetInputMapEnabled = InputMapEnabledAction_Decimal_1_8, SetInputMapValue = InputMapSetValueAction_Decimal_1_8 }},
            { MainMode.Decimal_9_16,    new MainModeRules { MinFloor=9, MaxFloor=16, DefaultNumberOfFloors=16, DisabledTrunkGroups=new List<string>{ "ENCODER_GROUP"}, SetInputMapEnabled = InputMapEnabledAction_Decimal_9_16, SetInputMapValue = InputMapSetValueAction_Decimal_9_16 }},
            { MainMode.Binary,          new MainModeRules { DisabledTrunkGroups=new List<string>{ "ENCODER_GROUP" }, SetInputMapEnabled = InputMapEnabledAction_Binary, SetInputMapValue = InputMapSetValueAction_Binary, IsBin0Enabled=true }},
            { MainMode.Gray,            new MainModeRules { DisabledTrunkGroups=new List<string>{ "ENCODER_GROUP" }, SetInputMapEnabled = InputMapEnabledAction_Binary, SetInputMapValue = InputMapSetValueAction_Binary, IsBin0Enabled=true }},
            { MainMode.CANEncoder,      new MainModeRules { IsGenerateArrowsEnabled = true }},
            { MainMode.ExternalPositionCan,         new MainModeRules { DisabledTrunkGroups=new List<string>{ "ENCODER_GROUP" }, IsGenerateArrowsEnabled = true }},
            { MainMode.ExternalPositionBle,         new MainModeRules { DisabledTrunkGroups=new List<string>{ "ENCODER_GROUP" }, IsGenerateArrowsEnabled = true }},
            
        };

        /// <summary>
        /// The cast throws InvalidCastException if the device passed in is not an FD1600.
        /// </summary>
        public FD1600ConfigurationHandler(IComIf comIf, DeviceConfigurationConfig config, IProduct device, IDeviceSoundIndexService soundIndexService, ILogger logger, IMessengerHub messengerHub, IChangeLogFileSystemCache changeLogFileSystemCache, IEConnectMobileClientApi eConnectApi, ILocalizer localizer, IFileSystemService fileSystemService, IUserService userService, IUserDialogs userDialogs, ISettingsService settingsService): base(comIf, config, device, soundIndexService, logger, messengerHub, changeLogFileSystemCache, eConnectApi, localizer, fileSystemService, userService, userDialogs, settingsService)
        {
            _fd1600 = (FD1600)device;
        }

        protected override async Task ExecuteFactoryDefaultCommand(System.Threading.CancellationToken cancellationToken, object param = null)
        {
            // Builds the factory-default system command with byte.MinValue and byte.MaxValue as
            // its arguments, then sends it and awaits the reply, passing the cancellation token
            // through.
            SerialDataCommand<FD1600GenericResponse> factoryDefaults = SystemCommand(SystemCommands.FactoryDefault, byte.MinValue, byte.MaxValue);
            await ComIf.SendReceive(factoryDefaults, cancellationToken);
        }

        protected override void SetupParameters()
        {
            // Base setup runs before any of the FD1600-specific callbacks below are registered.
            base.SetupParameters();
            
            SetupTrunkGroupsShow();
            SetupNumberOfFloorsDetermined();
            SetupNumberOfFloorsChangedByUser();
            SetupFloorsLabelsChangedByUser();
            SetupInputMapShow();
            SetupMainModeChangedByUser();
            SetupDisplayReducedAndOffTimes();

            // Each time it runs, this enables or disables every trunk group according to the mode
            // that is currently selected.
            Child("MAIN_MODE").OnFixedSetup((self, args) => 
            {
                
                OptionsControl mainMode = Child<OptionsControl>("MAIN_MODE");
                foreach (GroupControl trunkGroup in Configuration.Trunk.Items)
                {
                    MainModeRulesDict[(MainMode)mainMode.Value].SetTrunkGroupEnabled(trunkGroup);
                }
            });

            Child("BINARY_0_IS_FIRST_FLOOR").OnFixedSetup((self, args) =>
            {
                BoolControl bin0 = Child("BINARY_0_IS_FIRST_FLOOR") as BoolControl;
                // bin0 is editable only in Binary and Gray; every other mode makes it read-only.
                bin0.ReadOnly = !MainModeRulesDict[(MainMode)Child<OptionsControl>("MAIN_MODE").Value].IsBin0Enabled;
            }, Child("MAIN_MODE"));

            // The binary input count depends on bin0, so changing it rewrites all eight input maps
            // for the current mode and floor count.
            Child("BINARY_0_IS_FIRST_FLOOR").OnChangedByUserSetup((self, args) =>
            {
                return RewriteInputMap((MainMode)Child<OptionsControl>("MAIN_MODE").Value, (uint)Child<NumericControl>("NUMBER_OF_FLOORS").Value, ((BoolControl)self).Value);
            }, Child("MAIN_MODE"), Child("NUMBER_OF_FLOORS"));


            // System.Version compares component by component, so 1.28 and 1.29 pass while 1.30
            // does not. A version with a build part, such as 1.29.1, compares greater than 1.29.
            // Newer firmware gets no read-only rule for this control here.
            if (Device.DeviceInfo.FirmwareVersion <= new Version(1, 29))
            {
                Child("GENERATE_DIRECTION_ARROW").OnFixedSetup((self, args) =>
                {
                    (self as BoolControl).ReadOnly = !MainModeRulesDict[(MainMode)Child<OptionsControl>("MAIN_MODE").Value].IsGenerateArrowsEnabled;
                }, Child("MAIN_MODE"));
            }

            // Moving arrows are editable only in CANEncoder and the two external-position modes.
            Child("GENERATE_MOVING_ARROWS").OnFixedSetup((self, args) =>
            {
                (self as BoolControl).ReadOnly = !MainModeRulesDict[(MainMode)Child<OptionsControl>("MAIN_MODE").Value].IsGenerateArrowsEnabled;
            }, Child("MAIN_MODE"));

            // The up and down arrival sound indexes are editable only while ARRIVAL_SOUND equals
            // 3.
            Child("ARRIVAL_UP_SOUND_INDEX").OnFixedSetup((self, args) =>
            {
                (self as ParameterBaseControl).ReadOnly = (Child<OptionsControl>("ARRIVAL_SOUND").Value != 3);
            }, Child("ARRIVAL_SOUND"));

            Child("ARRIVAL_DOWN_SOUND_INDEX").OnFixedSetup((self, args) =>
            {
                (self as ParameterBaseControl).ReadOnly = (Child<OptionsControl>("ARRIVAL_SOUND").Value != 3);
            }, Child("ARRIVAL_SOUND"));

            Child("UNIT_ID").OnFixedSetup((self, args) =>
            {
                // Copies the selected list text of UNIT_ID into the device info each time this
                // setup runs.
                _fd1600.DeviceInfo.UnitId = ((OptionsControl)self).ListText;
            });
        }

        /// <summary>
        /// Times are valid when the off time is 0 or at least the reduced time. Example: off 30
        /// with reduced 10 is valid, while off 10 with reduced 30 is not.
        /// </summary>
        private bool DisplayReducedAndOffTimesValidation(uint offTime, uint reducedTime)
        {
            if ((offTime == 0) || (offTime >= reducedTime))
                return true;
            else
                return false;
        }

        private void SetupDisplayReducedAndOffTimes()
        {
            var displayOffTime = Child<NumericControl>("DISPLAY_OFF_TIME");
            var displayReducedTime = Child<NumericControl>("DISPLAY_REDUCED_TIME");
            // If an off-time edit breaks the rule, the reduced time is set equal to the off time
            // and written. Example: off 10 with reduced 30 sets reduced to 10. The edit itself is
            // always accepted.
            displayOffTime.OnChangedByUserSetup(async (self, args) =>
            {
                if (DisplayReducedAndOffTimesValidation((uint)displayOffTime.Value, (uint)displayReducedTime.Value))
                    return true; 
                displayReducedTime.SetValue(displayOffTime.Value);
                await WriteParameter(displayReducedTime);
                return true;
            }, displayReducedTime);
            // This is the mirror case: reduced 40 with off 20 raises the off time to 40 and writes
            // it.
            displayReducedTime.OnChangedByUserSetup( async (self, args) =>
            {
                if (DisplayReducedAndOffTimesValidation((uint)displayOffTime.Value, (uint)displayReducedTime.Value))
                    return true;
                displayOffTime.SetValue(displayReducedTime.Value);
                await WriteParameter(displayOffTime);
                return true;
            }, displayOffTime);
        }

        /// <summary>
        /// Loops over all eight inputs. For each one it clears the options filter while the control
        /// is read-only, makes it editable, and sets the mode's value. It then writes the control,
        /// applies the mode's read-only rule and filters the options again to match. It returns
        /// true once every input has been written.
        /// </summary>
        private async Task<bool> RewriteInputMap(MainMode mainMode, uint numberOfFloors, bool bin0)
        {
            logger.LogDebug($"RewriteInputMap for mainMode {mainMode}. Dependent on NUMBER_OF_FLOORS({numberOfFloors}) and BINARY_0_xx ({bin0}) ");

            // Update new value and set options
            for (int inputNr = 1; inputNr <= NumberOfInputs; inputNr++)
            {
                OptionsControl inputMap = Child<OptionsControl>($"INPUT_MAP_{inputNr}");

                MainModeRules rule = MainModeRulesDict[mainMode];

                inputMap.ReadOnly = true;
                
                MakeInputMapOptions(inputMap);

                inputMap.ReadOnly = false;

                // The value is set while the control is editable and before the write, so the
                // device receives the mode's mapping.
                rule.SetInputMapValue(inputMap, inputNr, numberOfFloors, bin0);

                logger.LogDebug($"Fiddled-with parameter: {inputMap}");

                await WriteParameter(inputMap);

                // The read-only state is applied after the write, and MakeInputMapOptions then
                // shows all options only if the control is still editable.
                rule.SetInputMapEnabled(inputMap, inputNr, numberOfFloors, bin0);
                MakeInputMapOptions(inputMap);
            }

            logger.LogDebug("Done rewriting input map");
            return true;
        }


        private void SetupMainModeChangedByUser()
        {
            // The mode change first clamps NUMBER_OF_FLOORS to the new mode's bounds, then
            // rewrites the input maps from that floor count. The device info mode is updated only
            // if the rewrite succeeds.
            Child("MAIN_MODE").OnChangedByUserSetup(async (self, args) =>
            {
                OptionsControl mainMode = (OptionsControl)self;
                NumericControl numberOfFloors = Child<NumericControl>("NUMBER_OF_FLOORS");
                BoolControl bin0 = Child<BoolControl>("BINARY_0_IS_FIRST_FLOOR");

                MainMode mainModeValue = (MainMode)mainMode.Value;
                MainModeRules rules = MainModeRulesDict[mainModeValue];

                // It may be that number of floors need to be written before input map is done
                SetNumberOfFloorsMinAndMax(numberOfFloors, rules);
                if (rules.GetNewNumberOfFloors(numberOfFloors))
                {
                    await WriteParameter(numberOfFloors);
                }

                if (!await RewriteInputMap(mainModeValue, (uint)numberOfFloors.Value, bin0.Value))
                {
                    return false;
                }

                _fd1600.DeviceInfo.MainMode = (MainMode)mainMode.Value;

                return true;
            }, Child("NUMBER_OF_FLOORS"), Child("BINARY_0_IS_FIRST_FLOOR"));
        }

        /// <summary>
        /// Sets read-only state and options for each input map from the current mode, floor count
        /// and bin0, without writing to the device.
        /// </summary>
        private void SetupInputMapShow()
        {
            for (int inputNr = 1; inputNr <= NumberOfInputs; inputNr++)
            {
                Child($"INPUT_MAP_{inputNr}").OnFixedSetup((self, args) =>
                {
                    OptionsControl mainMode = Child<OptionsControl>("MAIN_MODE");
                    NumericControl numberOfFloors = Child<NumericControl>("NUMBER_OF_FLOORS");
                    BoolControl bin0 = Child<BoolControl>("BINARY_0_IS_FIRST_FLOOR");
                    MainMode mainModeValue = (MainMode)mainMode.Value;
                    MainModeRules rules = MainModeRulesDict[mainModeValue];
                    // Takes the input number from the last character of the Id, e.g. INPUT_MAP_7
                    // gives 7; this works only for single-digit inputs.
                    int inputNr = int.Parse(self.Id[self.Id.Length - 1].ToString());
                    rules.SetInputMapEnabled((self as OptionsControl), inputNr, (uint)numberOfFloors.Value, bin0.Value);
                    MakeInputMapOptions(self as OptionsControl);
                }, Child("MAIN_MODE"), Child("NUMBER_OF_FLOORS"), Child("BINARY_0_IS_FIRST_FLOOR"));
            }
        }

        /// <summary>
        /// Each trunk group gets its own setup callback that enables or disables it for the
        /// selected mode.
        /// </summary>
        private void SetupTrunkGroupsShow()
        {
            foreach (GroupControl trunk in Configuration.Trunk.Items)
            {
                trunk.OnFixedSetup((self, args) =>
                {   
                    var mainMode = Child<OptionsControl>("MAIN_MODE");
                    MainModeRulesDict[(MainMode)mainMode.Value].SetTrunkGroupEnabled(self as GroupControl);
                }, Child("MAIN_MODE"));
            }
        }
        private void SetupNumberOfFloorsDetermined()
        {
            // Applies the mode's floor bounds and then removes or restores each of the 64 floor
            // groups. A group stays only if it lies inside the mode range and at or below the
            // current count. Example: Decimal_9_16 with 12 floors keeps groups 9 to 12 only.
            Child("NUMBER_OF_FLOORS").OnFixedSetup((self, args) =>
            {
                NumericControl numberOfFloors = (self as NumericControl);
                ulong value = (self as NumericControl).Value;
                MainMode mainModeValue = (MainMode)Child<OptionsControl>("MAIN_MODE").Value;
                MainModeRules rules = MainModeRulesDict[mainModeValue];
                
                SetNumberOfFloorsMinAndMax(numberOfFloors, rules);
                for (int i = 1; i <= 64; i++)
                {
                    bool removed = ((i < rules.MinFloor) || (i > rules.MaxFloor) || (i > (uint)value));
                    RemoveGroupAndSubItems(($"FLOOR_GROUP_{i}"), removed);
                }
            }, Child("MAIN_MODE"));
        }

        private void SetupNumberOfFloorsChangedByUser()
        {
            // Decimal and binary mappings depend on the floor count, so every change rewrites the
            // input maps.
            Child("NUMBER_OF_FLOORS").OnChangedByUserSetup(async (self, args) =>
            {
                NumericControl numberOfFloors = (NumericControl)self;
                OptionsControl mainMode = Child<OptionsControl>("MAIN_MODE");
                BoolControl bin0 = Child<BoolControl>("BINARY_0_IS_FIRST_FLOOR");

                if (!await RewriteInputMap((MainMode)mainMode.Value, (uint)numberOfFloors.Value, bin0.Value))
                {
                    return false;
                }

                return true;
            }, Child("MAIN_MODE"), Child("BINARY_0_IS_FIRST_FLOOR"));
        }

        private void SetupFloorsLabelsChangedByUser()
        {

            // Registers the same handler on FLOOR_1_NAME through FLOOR_64_NAME.
            for (int floorNumber = 1; floorNumber <= 64; floorNumber++)
            {
                Child($"FLOOR_{floorNumber}_NAME").OnChangedByUserSetup(async (self, args) =>
                {
                    StringControl floorNameControl = (self as StringControl);
                    string floorNameControlId = floorNameControl.Id;
                    // Splitting FLOOR_n_NAME on '_' yields n as the floor index.
                    int floorIndex = int.Parse(floorNameControlId.Split('_')[1]);
                    int floorLabelNumber;
                    // A label that is not a whole number is accepted as typed, with no renumbering
                    // or sound changes.
                    if (!int.TryParse(floorNameControl.Value, out floorLabelNumber))
                    {
                        return true;
                    }
                    OptionsControl language = Child<OptionsControl>("LANGUAGE");
                    NumericControl numberOfFloors = Child<NumericControl>("NUMBER_OF_FLOORS");


                    await SetFloorSoundSequence(language.Value, floorIndex, floorLabelNumber);
                    // Continues numbering from the next floor up to NUMBER_OF_FLOORS and stops at
                    // the first failure. Example: setting FLOOR_3_NAME to "5" with 6 floors labels
                    // floors 4, 5 and 6 as 6, 7 and 8 and sets their sound files to match.
                    for (floorLabelNumber++, floorIndex = floorIndex + 1; floorIndex <= (uint)numberOfFloors.Value; floorLabelNumber++, floorIndex++)
                    {

                        if (!await SetFloorLabel(floorIndex, floorLabelNumber))
                        {
                            return false;
                        }
                        if (!await SetFloorSoundSequence(language.Value, floorIndex, floorLabelNumber))
                        {
                            return false;
                        }
                    }

                    return true;
                }, Child("LANGUAGE"), Child("NUMBER_OF_FLOORS"));
            }
        }
        /// <summary>
        /// Applies the same removed flag to the group and to every nested item, so restoring a
        /// group also restores its contents.
        /// </summary>
        private void RemoveGroupAndSubItems(string groupId, bool removed)
        {
            GroupControl group = GetChild<GroupControl>(groupId);
            group.Removed = removed;
            foreach (ConfigurationItem ci in group.ItemsAndSubitems)
            {
                ci.Removed = removed;
            }
        }

        /// <summary>
        /// Writes the number as text to FLOOR_n_NAME and then to the device; it returns true once
        /// the write has been awaited.
        /// </summary>
        private async Task<bool> SetFloorLabel(int floorIndex, int floorNumber)
        {
            ParameterBaseControl floor = GetChild<ParameterBaseControl>($"FLOOR_{floorIndex}_NAME");
            
            floor.SetValue((floorNumber++).ToString());

            // No rechecking of options are needed, write to device
            await WriteParameter(floor);

            return true;
        }

        /// <summary>
        /// Looks up the file for this floor number in the loaded index file, under the folders
        /// chosen for the language and index version. If no file is found, the control is left
        /// unchanged, and the method returns true in both cases.
        /// </summary>
        private async Task<bool> SetFloorSoundSequence(int language, int floorIndex, int floorNumber)
        {
            SoundFileIndexControl index;
            index = GetChild<SoundFileIndexControl>($"FLOOR_{floorIndex}_SOUND_INDEX");
            string languageFolder, subFolder;
            GetSequenceFolder(soundIndexService.SoundIndexVersion, language, out languageFolder, out subFolder);
            ValviMex.IndexFilePicker.Models.Serializables.File cFile = Configuration.IdxFile.GetFile(languageFolder, subFolder, floorNumber);
            if(cFile != null)
            {
                index.SetValue(cFile);
                await WriteParameter(index);
            }
            return true;
        }

        /// <summary>
        /// The "F0"/"01" defaults apply to any index version other than 0.2 and to language values
        /// outside 0 to 5.
        /// </summary>
        private void GetSequenceFolder(Version indexFileVersion, int languageValue, out string languageFolder, out string subFolder)
        {
            languageFolder = "F0";
            subFolder = "01";
            if(indexFileVersion.Major == 0 & indexFileVersion.Minor == 2)
            {
                switch (languageValue)
                {
                    case 0:
                        languageFolder = "14";
                        subFolder = "07";
                        break;
                    case 1:
                        languageFolder = "17";
                        subFolder = "01";
                        break;
                    case 2:
                        languageFolder = "16";
                        subFolder = "0B";
                        break;
                    case 3:
                        languageFolder = "1A";
                        subFolder = "08";
                        break;
                    case 4:
                        languageFolder = "11";
                        subFolder = "03";
                        break;
                    case 5:
                        languageFolder = "F0";
                        subFolder = "01";
                        break;
                }
            }
        }

        /// <summary>
        /// The allowed values are 0, then 29 to 38, 45 to 54 and 63 to 67, which is 26 entries. A
        /// read-only control gets an empty filter instead.
        /// </summary>
        private void MakeInputMapOptions(OptionsControl inputMap)
        {
            int[] INPUT_MAP_NOT_USED = new int[] { 0 };                 // Not used
            int[] INPUT_MAP_DECIMAL_0_9 = Enumerable.ToArray(Enumerable.Range(29, 10));
            int[] INPUT_MAP_DECIMAL_1_10 = Enumerable.ToArray(Enumerable.Range(45,10));
            int[] INPUT_MAP_BINARY = Enumerable.ToArray(Enumerable.Range(63, 5));      // In order to match correct values       

            List<int> InputMapOptions = new List<int>();
            InputMapOptions.AddRange(INPUT_MAP_NOT_USED);
            InputMapOptions.AddRange(INPUT_MAP_DECIMAL_0_9);
            InputMapOptions.AddRange(INPUT_MAP_DECIMAL_1_10);
            InputMapOptions.AddRange(INPUT_MAP_BINARY);

            if (inputMap.ReadOnly)
            {
                inputMap.FilterOptions(new int[] { });
            }
            else
            {
                inputMap.FilterOptions(InputMapOptions.ToArray());
            }

        }

        /// <summary>
        /// Every input is mapped to 0.
        /// </summary>
        private static void InputMapSetValueAction_Default(OptionsControl control, int inputNr, uint numberOfFloors, bool bin0)
        {
            control.SetValue(0);
        }
        /// <summary>
        /// Input n gets 8 + n while n is within the floor count. Example: with 5 floors, inputs 1
        /// to 5 get 9 to 13 and inputs 6 to 8 get 0.
        /// </summary>
        private static void InputMapSetValueAction_Decimal_1_8(OptionsControl control, int inputNr, uint numberOfFloors, bool bin0)
        {
            int value = (inputNr <= numberOfFloors ? 9 + inputNr - 1 : 0);
            control.SetValue(value);
        }
        /// <summary>
        /// Input n covers floor n + 8 and gets 16 + n. Example: with 12 floors, inputs 1 to 4 get
        /// 17 to 20 and the rest get 0.
        /// </summary>
        private static void InputMapSetValueAction_Decimal_9_16(OptionsControl control, int inputNr, uint numberOfFloors, bool bin0)
        {
            int value = (inputNr + 8 <= numberOfFloors ? 17 + inputNr - 1 : 0);
            control.SetValue(value);
        }
        /// <summary>
        /// Inputs up to the count returned by Utils.BitsRequried get their own input number as the
        /// value, and the rest get 0. That count is taken for the floor count, or for one less when
        /// bin0 is set.
        /// </summary>
        private static void InputMapSetValueAction_Binary(OptionsControl control, int inputNr, uint numberOfFloors, bool bin0)
        {
            int value = (inputNr <= Utils.BitsRequried((int)numberOfFloors - (bin0 ? 1 : 0)) ? (inputNr + 1) - 1 : 0);  // value is +1
            control.SetValue(value);
        }


        /// <summary>
        /// Every input stays editable.
        /// </summary>
        private static void InputMapEnabledAction_Default(OptionsControl control, int inputNr, uint numberOfFloors, bool bin0)
        {
            control.ReadOnly = false;
        }
        /// <summary>
        /// Inputs carrying a floor become read-only, while unused ones stay editable; this mirrors
        /// the matching set-value rule.
        /// </summary>
        private static void InputMapEnabledAction_Decimal_1_8(OptionsControl control, int inputNr, uint numberOfFloors, bool bin0)
        {
            control.ReadOnly = (inputNr <= numberOfFloors);
        }
        /// <summary>
        /// Read-only when input n + 8 is within the floor count.
        /// </summary>
        private static void InputMapEnabledAction_Decimal_9_16(OptionsControl control, int inputNr, uint numberOfFloors, bool bin0)
        {
            control.ReadOnly = (inputNr + 8 <= numberOfFloors);
        }
        /// <summary>
        /// Read-only for the same inputs to which the binary set-value rule gives a non-zero value.
        /// </summary>
        private static void InputMapEnabledAction_Binary(OptionsControl control, int inputNr, uint numberOfFloors, bool bin0)
        {
            control.ReadOnly = (inputNr <= Utils.BitsRequried((int)numberOfFloors - (bin0 ? 1 : 0)));
        }


        /// <summary>
        /// Copies the mode's bounds onto the control. For Normal that is exactly 1 to 1.
        /// </summary>
        private static void SetNumberOfFloorsMinAndMax(NumericControl numberOfFloors, MainModeRules rules)
        {
            numberOfFloors.Min = rules.MinFloor;
            numberOfFloors.Max = rules.MaxFloor;
        }

    }
}
