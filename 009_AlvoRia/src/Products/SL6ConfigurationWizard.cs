/*
 * A guided configuration wizard for SL6 and SL6Plus products, built as a chain of nested step
 * classes in which most steps' GetNextStep constructs the step that follows. Initialize caches the
 * call-type and first-phone-number controls from the ConfigurationHandler and builds the root
 * step, so it must run before any step is created. The steps reach the wizard's dialogs,
 * localizer, logger and cached controls through their Wizard reference. The call type chosen at
 * the root decides the branch after it and whether CPC fields appear on phone-number steps. The
 * firmware version decides how the chain ends, and two steps copy values to other device
 * parameters with up to ten retries.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using AlvoRia.Models.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Products.Configuration.Wizard;
using AlvoRia.Services.UserDialogs;

namespace AlvoRia.Products
{
    /// <summary>
    /// The two ContextResolution attributes pair Wizard with SL6 and with SL6Plus, so one class
    /// covers both product types.
    /// </summary>
    [ContextResolution(typeof(Wizard), typeof(SL6))]
    [ContextResolution(typeof(Wizard), typeof(SL6Plus))]
    public class SL6ConfigurationWizard : Wizard
    {
        /// <summary>
        /// These private fields are read directly by the nested step classes through their Wizard
        /// property, which nested types may do.
        /// </summary>
        private IProduct device;
        private ILogger logger;
        private IUserDialogs userDialogs;
        private ILocalizer localizer;

        /// <summary>
        /// Null until Initialize runs; the root step's switch and the CPC checks in the
        /// phone-number steps all read its Value.
        /// </summary>
        public OptionsControl CallTypeOptionsControl { get; private set; }
        /// <summary>
        /// Its Value is copied into the TEST_ALARM and LMS_ALARM parameters when the user accepts
        /// the copy prompt on the first phone-number step.
        /// </summary>
        public StringControl PhoneNumOne { get; private set; }

        public SL6ConfigurationWizard(IProduct device, ILogger logger, ConfigurationHandler configurationHandler,
            IUserDialogs userDialogs, ILocalizer localizer) : base(configurationHandler)
        {
            this.device = device;
            this.logger = logger;
            this.userDialogs = userDialogs;
            this.localizer = localizer;
        }

        /// <summary>
        /// Fetches both shared controls before creating the root step, because the steps
        /// dereference CallTypeOptionsControl when they are built and when they navigate.
        /// </summary>
        public override void Initialize()
        {
            CallTypeOptionsControl =
                ConfigurationHandler.GetChild<OptionsControl>("PHONE_NUMBER_1_CALL_TYPE");
            PhoneNumOne = ConfigurationHandler.GetChild<StringControl>("PHONE_NUMBER_1");

            Trunk = new RootStep(device, this, ConfigurationHandler);
        }

        #region Steps
        /// <summary>
        /// Common base that stores the product, the owning wizard and the handler, and passes the
        /// input-error flag on to Step's HasInputError.
        /// </summary>
        abstract class SL6Step : Step
        {
            protected IProduct device { get; set; }
            protected SL6ConfigurationWizard Wizard { get; set; }
            protected ConfigurationHandler ConfigurationHandler { get; set; }
            public SL6Step(IProduct product, SL6ConfigurationWizard wizard, ConfigurationHandler configurationHandler, bool hasInputErrors = false)
            {
                device = product;
                Wizard = wizard;
                ConfigurationHandler = configurationHandler;
                // Only PhoneNumber1Step and PhoneNumber2Step let callers set this flag; Q23Step
                // uses it to mark an empty Q23 value on the following step.
                HasInputError = hasInputErrors;
            }
        }

        /// <summary>
        /// First step: it shows only the call type of phone number 1, and that choice drives the
        /// rest of the wizard.
        /// </summary>
        private class RootStep : SL6Step
        {
            public RootStep(IProduct sl6, SL6ConfigurationWizard wizard, ConfigurationHandler configurationHandler) : base(sl6, wizard, configurationHandler, false)
            {
                Items = new List<WizardItem>
                {
                    new Setting("PHONE_NUMBER_1_CALL_TYPE", "CALL_TYPE")
                };
            }

            public override Step GetNextStep()
            {
                // The write is started on the thread pool and not awaited, so the next step is
                // returned at once while the write keeps running; a failure only raises an error
                // toast.
                Task.Run(async () =>
                {
                    var success = await WritePhoneNumParams();
                    if (!success)
                    {
                        Wizard.userDialogs.ErrorToast(Wizard.localizer["PHONE_NUM_TYPE_WRITE_ERROR"]);
                    }
                });

                // Picks the branch from the chosen call type: P100, Q23 and CPC each get their own
                // entry step, and any other value goes straight to phone number 1.
                switch (Wizard.CallTypeOptionsControl.Value)
                {
                    case (int)PhoneType.P100:
                        return new P100Step(device, Wizard, ConfigurationHandler);
                    case (int)PhoneType.Q23:
                        return new Q23Step(device, Wizard, ConfigurationHandler);
                    case (int)PhoneType.CPC:
                        return new CPCStep(device, Wizard, ConfigurationHandler);
                    default:
                        return new PhoneNumber1Step(device, Wizard, ConfigurationHandler);
                }
            }

            /// <summary>
            /// Copies phone number 1's call type onto phone numbers 2 to 4 and writes each to the
            /// device, returning true as soon as one attempt writes all three.
            /// </summary>
            private async Task<bool> WritePhoneNumParams()
            {
                using (Wizard.userDialogs.Loading())
                {
                    // Up to ten attempts, each failure followed by a delay of 1000 + 100 × attempt
                    // ms: 1000 ms after attempt 0, 1900 ms after attempt 9, so 14.5 s of waiting
                    // before false is returned.
                    for (int attempt = 0; attempt < 10; attempt++)
                    {
                        try
                        {
                            var tokenSource = new CancellationTokenSource();
                            var token = tokenSource.Token;

                            // Loops over numbers 2, 3 and 4; if number 3 fails, the next attempt
                            // starts again from number 2 and rewrites it.
                            for (int phoneNumberNum = 2; phoneNumberNum <= 4; phoneNumberNum++)
                            {
                                var phoneNumCallType =
                                    ConfigurationHandler.GetChild<OptionsControl>($"PHONE_NUMBER_{phoneNumberNum}_CALL_TYPE");
                                phoneNumCallType.Value = Wizard.CallTypeOptionsControl.Value;
                                await ConfigurationHandler.WriteParameter(phoneNumCallType, token);
                            }

                            return true;
                        }
                        catch (TaskCanceledException)
                        {
                            await Task.Delay(1000 + 100 * attempt);
                        }
                        catch (Exception ex)
                        {
                            Wizard.logger.LogError(ex);
                            await Task.Delay(1000 + 100 * attempt);
                        }
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Extra step for the Q23 call type, which shows the Q23 setting before phone number 1.
        /// </summary>
        private class Q23Step : SL6Step
        {
            public Q23Step(IProduct sl6, SL6ConfigurationWizard wizard,
                ConfigurationHandler configurationHandler) : base(sl6, wizard, configurationHandler, false)
            {
                Items = new List<WizardItem>
                {
                    new Setting("Q23")
                };
            }

            public override Step GetNextStep()
            {
                // An empty or null Q23 value still moves on, but the PhoneNumber1Step is created
                // with its input-error flag set to true.
                var Q23Control = ConfigurationHandler.GetChild<StringControl>("Q23");
                if (String.IsNullOrEmpty(Q23Control.Value))
                {
                    return new PhoneNumber1Step(device, Wizard, ConfigurationHandler, true);
                }

                return new PhoneNumber1Step(device, Wizard, ConfigurationHandler);
            }

            /// <summary>
            /// Reports an error while the Q23 value is null or empty.
            /// </summary>
            public override bool HasInputErrors()
            {
                var stringControl = ConfigurationHandler.GetChild<StringControl>("Q23");
                return String.IsNullOrEmpty(stringControl.Value);
            }
        }

        /// <summary>
        /// Extra step for the P100 call type; it always continues to phone number 1.
        /// </summary>
        private class P100Step : SL6Step
        {
            public P100Step(IProduct sl6, SL6ConfigurationWizard wizard,
                ConfigurationHandler configurationHandler) : base(sl6, wizard, configurationHandler, false)
            {
                Items = new List<WizardItem>
                {
                    new Setting("P100")
                };
            }

            public override Step GetNextStep()
            {
                return new PhoneNumber1Step(device, Wizard, ConfigurationHandler);
            }

            /// <summary>
            /// Reports an error while the P100 value is null or empty.
            /// </summary>
            public override bool HasInputErrors()
            {
                var stringControl = ConfigurationHandler.GetChild<StringControl>("P100");
                return String.IsNullOrEmpty(stringControl.Value);
            }
        }

        /// <summary>
        /// Extra step for the CPC call type; it always continues to phone number 1.
        /// </summary>
        private class CPCStep : SL6Step
        {
            public CPCStep(IProduct sl6, SL6ConfigurationWizard wizard,
                ConfigurationHandler configurationHandler) : base(sl6, wizard, configurationHandler, false)
            {
                Items = new List<WizardItem>
                {
                    new Setting("CPC")
                };
            }
            public override Step GetNextStep()
            {
                return new PhoneNumber1Step(device, Wizard, ConfigurationHandler);
            }

            /// <summary>
            /// Reports an error while the CPC value is null or empty.
            /// </summary>
            public override bool HasInputErrors()
            {
                var stringControl = ConfigurationHandler.GetChild<StringControl>("CPC");
                return String.IsNullOrEmpty(stringControl.Value);
            }
        }

        /// <summary>
        /// Shows phone number 1 and lets the user copy it into both alarm numbers, which skips the
        /// following steps.
        /// </summary>
        private class PhoneNumber1Step : SL6Step
        {
            public PhoneNumber1Step(IProduct sl6, SL6ConfigurationWizard wizard,
                ConfigurationHandler configurationHandler, bool hasInputErrors = false) : base(sl6, wizard, configurationHandler, hasInputErrors)
            {
                Items = new List<WizardItem>
                {
                    new Setting("PHONE_NUMBER_1"),
                };
                // With the CPC call type, the number's CPC setting is shown as well; phone-number
                // steps 2 to 4 make the same check.
                if (Wizard.CallTypeOptionsControl.Value == (uint)PhoneType.CPC)
                {
                    Items.Add(new Setting("PHONE_NUMBER_1_CPC"));
                }
            }

            /// <summary>
            /// Returns null because this step's branching is done in GetNextStepAsync below.
            /// </summary>
            public override Step GetNextStep()
            {
                return null;
            }

            /// <summary>
            /// If the user answers yes, the alarm numbers are written and a null result follows on
            /// success. A failed write shows a toast and returns a fresh copy of this step. If the
            /// user answers no, the wizard continues to phone number 2.
            /// </summary>
            public override async Task<Step> GetNextStepAsync()
            {
                bool confirm = await Wizard.userDialogs.ConfirmAsync(Wizard.localizer["COPY_ALARM_NUM_SKIP_STEPS_MESSAGE"],
                    Wizard.localizer["COPY_ALARM_NUM_SKIP_STEPS_TITLE"], Wizard.localizer["YES"],
                    Wizard.localizer["NO"]);

                if (confirm)
                {
                    var success = await WriteAlarmNums();

                    if (!success)
                    {
                        Wizard.userDialogs.ErrorToast(Wizard.localizer["PHONE_NUM_TYPE_WRITE_ERROR"]);
                        return new PhoneNumber1Step(device, Wizard, ConfigurationHandler);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return new PhoneNumber2Step(device, Wizard, ConfigurationHandler);
                }
            }

            /// <summary>
            /// Reports an error while phone number 1 is null or empty.
            /// </summary>
            public override bool HasInputErrors()
            {
                var stringControl = ConfigurationHandler.GetChild<StringControl>("PHONE_NUMBER_1");
                return String.IsNullOrEmpty(stringControl.Value);
            }

            /// <summary>
            /// Writes the phone number 1 value into TEST_ALARM and then LMS_ALARM, using the same
            /// ten-attempt schedule as the root step: 1000 + 100 × attempt ms between tries, false
            /// after all ten fail.
            /// </summary>
            private async Task<bool> WriteAlarmNums()
            {
                using (Wizard.userDialogs.Loading())
                {
                    var alarmNumIds = new[] {"TEST_ALARM", "LMS_ALARM"};
                    for (int attempt = 0; attempt < 10; attempt++)
                    {
                        try
                        {
                            var tokenSource = new CancellationTokenSource();
                            var token = tokenSource.Token;

                            foreach (var alarmNumId in alarmNumIds)
                            {
                                var alarmNumControl = ConfigurationHandler.GetChild<StringControl>(alarmNumId);
                                // PhoneNumOne was fetched by the PHONE_NUMBER_1 id in Initialize,
                                // so this copies what the user just entered on this step.
                                alarmNumControl.Value = Wizard.PhoneNumOne.Value;
                                await ConfigurationHandler.WriteParameter(alarmNumControl, token);
                            }

                            return true;
                        }
                        catch (TaskCanceledException)
                        {
                            await Task.Delay(1000 + 100 * attempt);
                        }
                        catch (Exception ex)
                        {
                            Wizard.logger.LogError(ex);
                            await Task.Delay(1000 + 100 * attempt);
                        }
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Reached when the user declines the copy prompt; from here the steps run in a fixed order
        /// through phone numbers 3 and 4, the LMS and test alarm numbers, both inputs, the test
        /// interval and voice station 1.
        /// </summary>
        private class PhoneNumber2Step : SL6Step
        {
            public PhoneNumber2Step(IProduct sl6, SL6ConfigurationWizard wizard,
                ConfigurationHandler configurationHandler, bool hasInputErrors = false) : base(sl6, wizard, configurationHandler, hasInputErrors)
            {
                Items = new List<WizardItem>
                {
                    new Setting("PHONE_NUMBER_2"),
                };

                if (Wizard.CallTypeOptionsControl.Value == (uint)PhoneType.CPC)
                {
                    Items.Add(new Setting("PHONE_NUMBER_2_CPC"));
                }
            }

            /// <summary>
            /// No branching or validation here; it always moves to phone number 3.
            /// </summary>
            public override Step GetNextStep()
            {
                return new PhoneNumber3Step(device, Wizard, ConfigurationHandler);
            }
        }

        private class PhoneNumber3Step : SL6Step
        {
            public PhoneNumber3Step(IProduct sl6, SL6ConfigurationWizard wizard,
                ConfigurationHandler configurationHandler) : base(sl6, wizard, configurationHandler, false)
            {
                Items = new List<WizardItem>
                {
                    new Setting("PHONE_NUMBER_3"),
                };

                if (Wizard.CallTypeOptionsControl.Value == (uint)PhoneType.CPC)
                {
                    Items.Add(new Setting("PHONE_NUMBER_3_CPC"));
                }
            }

            public override Step GetNextStep()
            {
                return new PhoneNumber4Step(device, Wizard, ConfigurationHandler);
            }
        }

        /// <summary>
        /// Last phone-number step; after it the wizard asks for the alarm numbers that the copy
        /// prompt on step 1 would otherwise have filled.
        /// </summary>
        private class PhoneNumber4Step : SL6Step
        {
            public PhoneNumber4Step(IProduct sl6, SL6ConfigurationWizard wizard,
                ConfigurationHandler configurationHandler) : base(sl6, wizard, configurationHandler, false)
            {
                Items = new List<WizardItem>
                {
                    new Setting("PHONE_NUMBER_4"),
                };

                if (Wizard.CallTypeOptionsControl.Value == (uint)PhoneType.CPC)
                {
                    Items.Add(new Setting("PHONE_NUMBER_4_CPC"));
                }
            }

            public override Step GetNextStep()
            {
                return new LMSAlarmPhoneNumberStep(device, Wizard, ConfigurationHandler);
            }
        }

        /// <summary>
        /// Shows the LMS alarm number together with its own call type, which is set here and not
        /// copied from phone number 1.
        /// </summary>
        private class LMSAlarmPhoneNumberStep : SL6Step
        {
            public LMSAlarmPhoneNumberStep(IProduct sl6, SL6ConfigurationWizard wizard,
                ConfigurationHandler configurationHandler) : base(sl6, wizard, configurationHandler, false)
            {
                Items = new List<WizardItem>
                {
                    new Setting("LMS_ALARM"),
                    new Setting("LMS_ALARM_CALL_TYPE")
                };
            }

            public override Step GetNextStep()
            {
                return new TesAlarmPhoneNumberStep(device, Wizard, ConfigurationHandler);
            }
        }

        /// <summary>
        /// Shows the test alarm number and its call type, then moves on to input 1.
        /// </summary>
        private class TesAlarmPhoneNumberStep : SL6Step
        {
            public TesAlarmPhoneNumberStep(IProduct sl6, SL6ConfigurationWizard wizard,
                ConfigurationHandler configurationHandler) : base(sl6, wizard, configurationHandler, false)
            {
                Items = new List<WizardItem>
                {
                    new Setting("TEST_ALARM"),
                    new Setting("TEST_ALARM_CALL_TYPE")
                };
            }

            public override Step GetNextStep()
            {
                return new Input1Step(device, Wizard, ConfigurationHandler);
            }
        }

        /// <summary>
        /// Groups the settings for input 1: function, type, LMS code, value and unit.
        /// </summary>
        private class Input1Step : SL6Step
        {
            public Input1Step(IProduct sl6, SL6ConfigurationWizard wizard,
                ConfigurationHandler configurationHandler) : base(sl6, wizard, configurationHandler, false)
            {
                Items = new List<WizardItem>
                {
                    new Setting("INPUT_1_FUNCTION"),
                    new Setting("INPUT_1_TYPE"),
                    new Setting("INPUT_1_LMS_CODE"),
                    new Setting("INPUT_1_VALUE"),
                    new Setting("INPUT_1_UNIT"),
                    new Setting("INPUT_1_TYPE"),
                };
            }

            public override Step GetNextStep()
            {
                return new Input2Step(device, Wizard, ConfigurationHandler);
            }
        }

        /// <summary>
        /// Same set of settings as Input1Step, but for input 2; it is followed by the test alarm
        /// interval.
        /// </summary>
        private class Input2Step : SL6Step
        {
            public Input2Step(IProduct sl6, SL6ConfigurationWizard wizard,
                ConfigurationHandler configurationHandler) : base(sl6, wizard, configurationHandler, false)
            {
                Items = new List<WizardItem>
                {
                    new Setting("INPUT_2_FUNCTION"),
                    new Setting("INPUT_2_TYPE"),
                    new Setting("INPUT_2_LMS_CODE"),
                    new Setting("INPUT_2_VALUE"),
                    new Setting("INPUT_2_UNIT"),
                    new Setting("INPUT_2_TYPE"),
                };
            }

            public override Step GetNextStep()
            {
                return new TestAlarmIntervalStep(device, Wizard, ConfigurationHandler);
            }
        }

        /// <summary>
        /// Shows the test alarm interval on its own, then moves on to voice station 1.
        /// </summary>
        private class TestAlarmIntervalStep : SL6Step
        {
            public TestAlarmIntervalStep(IProduct sl6, SL6ConfigurationWizard wizard,
                ConfigurationHandler configurationHandler) : base(sl6, wizard, configurationHandler, false)
            {
                Items = new List<WizardItem>
                {
                    new Setting("TEST_ALARM_INTERVAL"),
                };
            }

            public override Step GetNextStep()
            {
                return new VoiceStation1Step(device, Wizard, ConfigurationHandler);
            }
        }

        /// <summary>
        /// Shows the type and input type of voice station 1; what follows depends on the firmware
        /// version.
        /// </summary>
        private class VoiceStation1Step : SL6Step
        {
            public VoiceStation1Step(IProduct sl6, SL6ConfigurationWizard wizard,
                ConfigurationHandler configurationHandler) : base(sl6, wizard, configurationHandler, false)
            {
                Items = new List<WizardItem>
                {
                    new Setting("VOICE_STATION_1_TYPE"),
                    new Setting("VOICE_STATION_1_INPUT_TYPE")
                };
            }

            /// <summary>
            /// System.Version compares the minor number as an integer, so 4.60 and later go to the
            /// indication step, 4.20 to 4.59 skip straight to the BLE password, and anything lower
            /// ends the chain. For example, 4.7 has minor 7 and goes to the BLE password step.
            /// </summary>
            public override Step GetNextStep()
            {
                if (device.DeviceInfo.FirmwareVersion >= new Version(4, 60))
                {
                    return new TestAlarmIndicationStep(device, Wizard, ConfigurationHandler);
                }
                else if(device.DeviceInfo.FirmwareVersion >= new Version(4, 20))
                {
                    return new BLEPasswordStep(device, Wizard, ConfigurationHandler);
                }
                return null;
            }
        }

        private class TestAlarmIndicationStep : SL6Step
        {
            public TestAlarmIndicationStep(IProduct sl6, SL6ConfigurationWizard wizard,
                ConfigurationHandler configurationHandler) : base(sl6, wizard, configurationHandler, false)
            {
                Items = new List<WizardItem>
                {
                    new Setting("TEST_ALARM_FAILURE_INDICATION"),
                };
            }

            /// <summary>
            /// Coming from VoiceStation1Step, the firmware is already at least 4.60, so this check
            /// passes and the BLE password step follows.
            /// </summary>
            public override Step GetNextStep()
            {
                if (device.DeviceInfo.FirmwareVersion >= new Version(4, 20))
                {
                    return new BLEPasswordStep(device, Wizard, ConfigurationHandler);
                }
                return null;
            }
        }

        /// <summary>
        /// Final step on firmware 4.20 and later; it shows the BLE configuration password.
        /// </summary>
        private class BLEPasswordStep : SL6Step
        {
            public BLEPasswordStep(IProduct sl6, SL6ConfigurationWizard wizard,
                ConfigurationHandler configurationHandler) : base(sl6, wizard, configurationHandler, false)
            {
                Items = new List<WizardItem>
                {
                    new Setting("BLE_CONFIGURATION_PASSWORD"),
                };
            }

            /// <summary>
            /// Returns null, which ends the chain like the other null-returning branches above.
            /// </summary>
            public override Step GetNextStep()
            {
                return null;
            }
        }
        #endregion
    }
}
