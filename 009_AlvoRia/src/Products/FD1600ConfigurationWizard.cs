/*
 * Builds the FD1600 configuration wizard as a chain of steps, each listing the info texts and
 * settings to show. Initialize fetches four controls from the configuration handler and creates
 * RootStep as Trunk. Each step's GetNextStep creates its successor, passing on the same device,
 * wizard and handler. The steps read the main mode value through the wizard to pick their path and
 * their items. Because a step builds its item list in its constructor, the list reflects the main
 * mode value at the moment GetNextStep runs.
 */
using AlvoRia.Models.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Products.Configuration.Wizard;
using AlvoRia.Resources;
using System.Collections.Generic;
using System.Linq;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(Wizard), typeof(FD1600))]
    public class FD1600ConfigurationWizard : Wizard
    {
        /// <summary>
        /// Held as IProduct here and cast to FD1600 only when Initialize builds the root step.
        /// </summary>
        private IProduct device;
        public OptionsControl MainModeOptionsControl { get; private set; }

        public OptionsControl ArrivalTriggerOptionsControl { get; private set; }

        public NumericControl NumberOfFloorsNumericControl { get; private set; }

        public BoolControl Binary0IsFirstFloorBoolControl { get; private set; }

        /// <summary>
        /// Mode 5 or 6 counts as binary, and both values are also in the parallel set 3 to 6, so
        /// every binary mode is also parallel. Reading either property before Initialize throws
        /// NullReferenceException, because MainModeOptionsControl is still null.
        /// </summary>
        protected bool IsBinaryInputType => new int[] { 5, 6 }.Any(x => x == MainModeOptionsControl.Value);
        protected bool IsParallellInputType => new int[] { 3, 4, 5, 6 }.Any(x => x == MainModeOptionsControl.Value);

        public FD1600ConfigurationWizard(IProduct device, ConfigurationHandler configurationHandler) : base(configurationHandler)
        {
            this.device = device;
        }

        public override void Initialize()
        {
            // These four properties are set only here, so Initialize must run before any step
            // reads them.
            MainModeOptionsControl = ConfigurationHandler.GetChild<OptionsControl>("MAIN_MODE");
            NumberOfFloorsNumericControl = ConfigurationHandler.GetChild<NumericControl>("NUMBER_OF_FLOORS");
            ArrivalTriggerOptionsControl = ConfigurationHandler.GetChild<OptionsControl>("ARRIVAL_TRIGGER");
            Binary0IsFirstFloorBoolControl = ConfigurationHandler.GetChild<BoolControl>("BINARY_0_IS_FIRST_FLOOR");

            // Both are direct casts, so a device that is not an FD1600 or a handler of another
            // type throws InvalidCastException here.
            Trunk = new RootStep((FD1600)this.device, this, (FD1600ConfigurationHandler)this.ConfigurationHandler);
        }

        /// <summary>
        /// Shared base that keeps the device, wizard and handler, so each step can hand the same
        /// three objects to the step it creates.
        /// </summary>
        private abstract class Fd1600Step : Step
        {
            protected FD1600 Fd1600 { get; set; }
            protected FD1600ConfigurationWizard Wizard { get; set; }
            protected FD1600ConfigurationHandler ConfigurationHandler { get; set; }

            public Fd1600Step(FD1600 fd1600, FD1600ConfigurationWizard wizard, FD1600ConfigurationHandler configurationHandler)
            {
                Fd1600 = fd1600;
                Wizard = wizard;
                ConfigurationHandler = configurationHandler;
            }
        }

        private class RootStep : Fd1600Step
        {
            public RootStep(FD1600 fd1600, FD1600ConfigurationWizard wizard, FD1600ConfigurationHandler configurationHandler)
                : base(fd1600, wizard, configurationHandler)
            {
                Items = new List<WizardItem>()
                {
                    new Setting("UNIT_ID"),
                    new Setting("LANGUAGE"),
                    new Info("FD1600_WIZARD_MAIN_MODE_EXTRA_INFO", hideWhenDisabled: false),
                    new Setting("MAIN_MODE")
                };
            }

            /// <summary>
            /// Branches on the main mode value read when this is called: 2 returns no next step, 7
            /// adds the encoder step, and every other value goes straight to the floors step.
            /// </summary>
            public override Step GetNextStep()
            {
                if (Wizard.MainModeOptionsControl.Value == 2) // Simple
                {
                    return null;
                }
                else if (Wizard.MainModeOptionsControl.Value == 7) //Scurion
                {
                    // The encoder step always leads on to FloorsStep, so this path rejoins the
                    // common sequence.
                    return new CANOpenForLiftEncoderStep(Fd1600, Wizard, ConfigurationHandler);
                }
                else
                {
                    return new FloorsStep(Fd1600, Wizard, ConfigurationHandler);
                }
            }
        }

        private class CANOpenForLiftEncoderStep : Fd1600Step
        {
            public CANOpenForLiftEncoderStep(FD1600 fd1600, FD1600ConfigurationWizard wizard, FD1600ConfigurationHandler configurationHandler)
                : base(fd1600, wizard, configurationHandler)
            {
                Items = new List<WizardItem>()
                {
                    new Info("FD1600_CAN_OPEN_FOR_LIFT_ENCODER_INFORMATION", hideWhenDisabled: false),
                    new Setting("ENCODER_SPEED_LIMIT"),
                    new Setting("ENCODER_RESOLUTION")
                };
            }

            public override Step GetNextStep()
            {
                return new FloorsStep(Fd1600, Wizard, ConfigurationHandler);
            }
        }

        private class FloorsStep : Fd1600Step
        {
            public FloorsStep(FD1600 fd1600, FD1600ConfigurationWizard wizard, FD1600ConfigurationHandler configurationHandler)
                : base(fd1600, wizard, configurationHandler)
            {
                Items = new List<WizardItem>()
                {
                        new Info("FD1600_SETUP_FLOORS_INFORMATION", hideWhenDisabled: false),
                        new Setting("NUMBER_OF_FLOORS")
                };

                // Both inserts go to index 1, so their order decides the layout. Mode 3 or 4 gives
                // Info, INPUT_TYPE, NUMBER_OF_FLOORS. Mode 5 or 6 inserts INPUT_TYPE first, then
                // BINARY_0_IS_FIRST_FLOOR pushes it down, giving Info, BINARY_0_IS_FIRST_FLOOR,
                // INPUT_TYPE, NUMBER_OF_FLOORS. Any other mode gives only Info and
                // NUMBER_OF_FLOORS.
                if (wizard.IsParallellInputType)
                {
                    Items.Insert(1, new Setting("INPUT_TYPE"));
                }

                if (wizard.IsBinaryInputType)
                {
                    Items.Insert(1, new Setting("BINARY_0_IS_FIRST_FLOOR"));
                }
            }

            public override Step GetNextStep()
            {
                return new FloorNamesStep(Fd1600, Wizard, ConfigurationHandler);
            }
        }

        private class FloorNamesStep : Fd1600Step
        {
            public FloorNamesStep(FD1600 fd1600, FD1600ConfigurationWizard wizard, FD1600ConfigurationHandler configurationHandler)
                : base(fd1600, wizard, configurationHandler)
            {
                Items = new List<WizardItem>()
                {
                    new Info("FD1600_FLOOR_NAMES_INFORMATION", hideWhenDisabled: false)
                };

                // Checks all 64 possible floor slots and adds a name setting only where the
                // control is not marked Removed. For example, if only floors 1 to 4 remain, the
                // step shows the info text plus FLOOR_1_NAME through FLOOR_4_NAME.
                for (var i = 1; i <= 64; i++)
                {
                    if (!ConfigurationHandler.GetChild<ParameterBaseControl>($"FLOOR_{i}_NAME").Removed)
                    {
                        Items.Add(new Setting($"FLOOR_{i}_NAME"));
                    }
                }
            }

            public override Step GetNextStep()
            {
                return new FloorSoundsStep(Fd1600, Wizard, ConfigurationHandler);
            }
        }

        private class FloorSoundsStep : Fd1600Step
        {
            public FloorSoundsStep(FD1600 fd1600, FD1600ConfigurationWizard wizard, FD1600ConfigurationHandler configurationHandler)
                : base(fd1600, wizard, configurationHandler)
            {
                Items = new List<WizardItem>()
                {
                    new Info("FD1600_FLOOR_SOUNDS_INFORMATION", hideWhenDisabled: false),
                };
                // Same 64-slot filter as the names step, applied to the per-floor sound index
                // controls.
                for (var i = 1; i <= 64; i++)
                {
                    if (!ConfigurationHandler.GetChild<ParameterBaseControl>($"FLOOR_{i}_SOUND_INDEX").Removed)
                    {
                        Items.Add(new Setting($"FLOOR_{i}_SOUND_INDEX"));
                    }
                }
            }

            public override Step GetNextStep()
            {
                return new ArrivalTriggerStep(Fd1600, Wizard, ConfigurationHandler);
            }
        }

        private class ArrivalTriggerStep : Fd1600Step
        {
            public ArrivalTriggerStep(FD1600 fd1600, FD1600ConfigurationWizard wizard, FD1600ConfigurationHandler configurationHandler)
                : base(fd1600, wizard, configurationHandler)
            {
                Items = new List<WizardItem>()
                {
                    new Info("FD1600_ARRIVAL_TRIGGER_INFORMATION", hideWhenDisabled: false),
                    new Setting("ARRIVAL_TRIGGER"),
                    new Setting("ARRIVAL_SOUND"),
                    new Setting("ARRIVAL_UP_SOUND_INDEX"),
                    new Setting("ARRIVAL_DOWN_SOUND_INDEX")
                };
            }

            public override Step GetNextStep()
            {
                return new InputMapStep(Fd1600, Wizard, ConfigurationHandler);
            }
        }

        private class InputMapStep : Fd1600Step
        {
            public InputMapStep(FD1600 fd1600, FD1600ConfigurationWizard wizard, FD1600ConfigurationHandler configurationHandler)
                : base(fd1600, wizard, configurationHandler)
            {
                // INPUT_TYPE is listed here for every mode, so in parallel modes it also appears
                // in FloorsStep.
                Items = new List<WizardItem>()
                {
                    new Info("INPUT_MAP", hideWhenDisabled: false),
                    new Setting("INPUT_TYPE"),
                    new Setting("INPUT_MAP_1"),
                    new Setting("INPUT_MAP_2"),
                    new Setting("INPUT_MAP_3"),
                    new Setting("INPUT_MAP_4"),
                    new Setting("INPUT_MAP_5"),
                    new Setting("INPUT_MAP_6"),
                    new Setting("INPUT_MAP_7"),
                    new Setting("INPUT_MAP_8"),
                };
            }

            public override Step GetNextStep()
            {
                // Returning null leaves no step after the input map; every path except mode 2
                // reaches this step.
                return null;
            }
        }
    }
}
