/*
 * Drives a motor controller over a serial line with text commands: "OR:xxxx" reads a register and
 * gets eight hex digits back, and "OW:xxxx:value" writes one and must be answered with "OK!". Open
 * connects, waits until the link leaves the connecting state, and reads every setting once into
 * private fields. After that the properties serve those cached fields; when set, they validate the
 * value, scale it to the drive's fixed-point form and write it through writeData. Operating type,
 * control type and control input are linked, so changing one can rewrite registers and reset the
 * cached fields of the others. Identity, version and error queries read on demand and cache what
 * they get, and every reader falls back to a default while the connection is in the Error state.
 */
using bradalio.Language.Properties;
using log4net;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace bradalio.Communication
{
    public class eeDriveCommunication : IDriveCommunication
    {
        /// <summary>
        /// Bit 2 (value 4) of the word held in register 0094. LimitSwitch reports NormallyOpen
        /// while this bit is set, and its setter toggles only this bit.
        /// </summary>
        private const uint closedLimitSwitch = 1u << 2;

        private SerialCommunication serialCommunication;

        /// <summary>
        /// Cached copies of the three linked mode settings. The private set methods can change
        /// controlType and controlInput directly, without going through their property setters.
        /// </summary>
        private OperatingType operatingType;
        private ControlType controlType;
        private ControlInput controlInput;

        /// <summary>
        /// Scaled values filled by Open. A read that fails, or that runs while in Error, leaves -1
        /// here, and the setters compare new values against these fields before writing.
        /// </summary>
        private float accelerationR1;
        private float brakeR2;
        private float brakeFastStop;
        private float brakeEndswitch;
        /// <summary>
        /// The whole raw word from register 0094, kept so the LimitSwitch setter can flip one bit
        /// and write the other bits back unchanged. A failed read leaves 0.
        /// </summary>
        private uint limitSwitchValue;
        private float slowRotationSpeed;
        /// <summary>
        /// The absolute fast speed. The drive stores only its difference from slowRotationSpeed, so
        /// Open adds the two together and both speed setters rewrite the difference.
        /// </summary>
        private float fastRotationSpeed;
        private float delayTime;
        private float hysteresis;
        private float torqueNominalValue;
        private float rotationNominalValue;
        private float offset;
        private float securedZero;
        private float brakeDelayReleaseTime;
        private float brakeDelayLockTime;

        /// <summary>
        /// Identity, cycle-time and version values read lazily. Null or empty means not read yet,
        /// so a failed read is tried again on the next call.
        /// </summary>
        private int? serialNumber;
        private int? serialNumbereepos;
        private int? cycleTimeCurrent;
        private int? cycleTimeSpeed;
        private int? cycleTimePosition;
        private string deviceRevision;
        private string bootLoaderVersion;
        private string firmwareVersion;
        private string firmwareSoftwareVersion;
        private string customerApplicationVersion;

        /// <summary>
        /// CAN-related settings read once in Open; each setter updates its field only after the
        /// device accepted the write.
        /// </summary>
        private bool canOpenActive;
        private ControllerRelease controllerRelease;
        private uint baseNodeNumber;
        private CAN_BaudRate baudRate;

        private ILog logger;

        /// <summary>
        /// Decoded error numbers cached by GetErrors. Null means nothing is cached, and ResetErrors
        /// sets it back to null.
        /// </summary>
        private List<int> errorList;

        public event EventHandler ErrorsResetted;

        public event EventHandler ValuesResetted;

        public string Port { get => serialCommunication.PortName; }

        /// <summary>
        /// Creates the serial link without connecting. Open must run before the properties hold
        /// device values; until then they return the type defaults.
        /// </summary>
        public eeDriveCommunication(string port)
        {
            logger = LogManager.GetLogger(GetType());

            serialCommunication = new SerialCommunication(port);
            // The link's check command is the same register read that GetSerialnumber uses.
            serialCommunication.CheckCommand = "OR:0014\r";

            errorList = null;
        }

        /// <summary>
        /// Must run before the properties are used, because every property is cached here. Each
        /// read helper returns its fallback value when the link ended in Error, so Open itself does
        /// not throw for that state.
        /// </summary>
        public void Open()
        {
            serialCommunication.Connect();
            // Polls in 10 ms steps while the state is still its default or Connecting. The loop
            // ends on any other state, Error included.
            while (serialCommunication.State == default(State) || serialCommunication.State == State.Connecting)
            {
                Thread.Sleep(10);
            }
            logger.Info("Opening Connection: " + serialCommunication.State);

            // Control type must be read before control input, because readControlInput picks which
            // register to query from controlType.
            operatingType = readOperatingType();
            controlType = readControlType();
            controlInput = readControlInput();
            accelerationR1 = readAccelerationValue("OR:00F3\r");
            brakeR2 = readAccelerationValue("OR:00F4\r");
            brakeFastStop = readAccelerationValue("OR:00F8\r");
            brakeEndswitch = readAccelerationValue("OR:00F7\r");
            slowRotationSpeed = readRotationValue("OR:00FE\r");
            // Register 0103 holds the fast speed minus the slow one. For example, slow 10 and a
            // stored 40 give 50. A failed read puts its -1 into the sum.
            fastRotationSpeed = readRotationValue("OR:0103\r") + slowRotationSpeed;
            delayTime = readTimeValue("OR:0035\r");
            hysteresis = readRotationValue("OR:00FA\r");
            torqueNominalValue = readTorqueValue();
            rotationNominalValue = readRotationValue("OR:00F0\r");
            offset = readVoltageValue("OR:0090\r");
            securedZero = readVoltageValue("OR:0092\r");
            brakeDelayReleaseTime = readTimeValue("OR:0033\r");
            brakeDelayLockTime = readTimeValue("OR:0034\r");
            limitSwitchValue = readLimitSwitch();
            canOpenActive = readCanOpenActive();
            controllerRelease = readControllerRelease();
            baseNodeNumber = readBaseNodeValue();
            baudRate = readBaudRate();
        }

        /// <summary>
        /// Only disconnects; the cached fields keep their last values.
        /// </summary>
        public void Close()
        {
            serialCommunication.Disconnect();
        }

        /// <summary>
        /// Acceleration is stored with 8 fractional bits: the value is multiplied by 256 and
        /// rounded. For example, 25 gives 6400, which is written as 00001900.
        /// </summary>
        public float AccelerationR1
        {
            get => accelerationR1;

            set
            {
                // The guard compares the raw input with the cache, so setting the current value
                // again sends nothing.
                if (accelerationR1 == value)
                {
                    return;
                }
                if (value < 0 || value > 200)
                {
                    throw new ArgumentException(Resources.Exception_ValidateAcceleration0_200);
                }
                // The field changes before the writes, so if writeData throws, the getter already
                // returns the new value.
                accelerationR1 = value;

                int requestedValue = (int)Math.Round(value * 256);
                string commandValue = requestedValue.ToString("X8");
                // The same value goes to two registers, 00F3 and 00F5. Open reads back only 00F3.
                writeData("OW:00F3:" + commandValue + "\r", "acceleration r1");
                writeData("OW:00F5:" + commandValue + "\r", "acceleration r1");
            }
        }

        /// <summary>
        /// Uses the same range and times-256 encoding as AccelerationR1. It writes both 00F4 and
        /// 00F6, but Open reads back only 00F4.
        /// </summary>
        public float BrakeR2
        {
            get => brakeR2;

            set
            {
                if (brakeR2 == value)
                {
                    return;
                }
                if (value < 0 || value > 200)
                {
                    throw new ArgumentException(Resources.Exception_ValidateAcceleration0_200);
                }
                brakeR2 = value;

                int requestedValue = (int)Math.Round(value * 256);
                string commandValue = requestedValue.ToString("X8");
                writeData("OW:00F4:" + commandValue + "\r", "brake r2");
                writeData("OW:00F6:" + commandValue + "\r", "brake r2");
            }
        }

        /// <summary>
        /// Accepts 5 to 250 and uses the times-256 encoding. For example, 100 becomes 25600, hex
        /// 00006400, in register 00F8.
        /// </summary>
        public float BrakeFastStop
        {
            get => brakeFastStop;

            set
            {
                if (brakeFastStop == value)
                {
                    return;
                }
                if (value < 5 || value > 250)
                {
                    throw new ArgumentException(Resources.Exception_ValidateAcceleration0_1000);
                }
                brakeFastStop = value;

                int requestedValue = (int)Math.Round(value * 256);
                string commandValue = requestedValue.ToString("X8");
                writeData("OW:00F8:" + commandValue + "\r", "brake fast stop");
            }
        }

        /// <summary>
        /// Uses the same range and encoding as BrakeFastStop, stored in register 00F7.
        /// </summary>
        public float BrakeEndswitch
        {
            get => brakeEndswitch;

            set
            {
                if (brakeEndswitch == value)
                {
                    return;
                }
                if (value < 5 || value > 250)
                {
                    throw new ArgumentException(Resources.Exception_ValidateAcceleration0_1000);
                }
                brakeEndswitch = value;

                int requestedValue = (int)Math.Round(value * 256);
                string commandValue = requestedValue.ToString("X8");
                writeData("OW:00F7:" + commandValue + "\r", "brake fast stop");
            }
        }

        /// <summary>
        /// Speeds are stored with 12 fractional bits (times 4096). Setting the slow speed also
        /// rewrites the fast-speed difference, because the drive keeps the fast speed relative to
        /// the slow one.
        /// </summary>
        public float SlowRotationSpeed
        {
            get => slowRotationSpeed;

            set
            {
                if (slowRotationSpeed == value)
                {
                    return;
                }
                // The range and ordering checks run on the unrounded value. The slow speed may
                // equal the cached fast speed but may not exceed it.
                if (value < 2 || value > 169)
                {
                    throw new ArgumentException(Resources.Exception_ValidateRotation);
                }
                if (value > fastRotationSpeed)
                {
                    throw new ArgumentException(Resources.Exception_ValidateRotationLow);
                }
                // Rounds to one decimal before storing and encoding; for example, 10.04 becomes
                // 10.0.
                value = (float)Math.Round(value, 1);

                slowRotationSpeed = value;

                int requestedValue = (int)Math.Round(value * 4096);
                string commandValue = requestedValue.ToString("X8");
                // 00FE gets the positive speed and 00FD its negation. For example, -1 * 10 * 4096
                // = -40960, which X8 formats in two's complement as FFFF6000.
                writeData("OW:00FE:" + commandValue + "\r", "slow rotation speed");
                requestedValue = (int)Math.Round(-1 * value * 4096);
                commandValue = requestedValue.ToString("X8");
                writeData("OW:00FD:" + commandValue + "\r", "slow rotation speed");

                // With fast 50 and a new slow 10, the difference is 40 * 4096 = 163840, hex
                // 00028000, and its negation FFFD8000 goes to 0102.
                requestedValue = (int)Math.Round((fastRotationSpeed - slowRotationSpeed) * 4096);
                commandValue = requestedValue.ToString("X8");
                writeData("OW:0103:" + commandValue + "\r", "fast rotation speed");
                commandValue = (-1 * requestedValue).ToString("X8");
                writeData("OW:0102:" + commandValue + "\r", "fast rotation speed");
            }
        }

        /// <summary>
        /// Must be at least the cached slow speed. Only the difference to the slow speed is sent:
        /// to 0103 as is, and negated to 0102.
        /// </summary>
        public float FastRotationSpeed
        {
            get => fastRotationSpeed;

            set
            {
                if (fastRotationSpeed == value)
                {
                    return;
                }
                if (value < 2 || value > 169)
                {
                    throw new ArgumentException(Resources.Exception_ValidateRotation);
                }
                if (value < slowRotationSpeed)
                {
                    throw new ArgumentException(Resources.Exception_ValidateRotationFast);
                }
                // Rounds to one decimal, so the difference is computed from the rounded value.
                value = (float)Math.Round(value, 1);

                fastRotationSpeed = value;

                int requestedValue = (int)Math.Round((value - slowRotationSpeed) * 4096);
                string commandValue = requestedValue.ToString("X8");
                writeData("OW:0103:" + commandValue + "\r", "fast rotation speed");
                commandValue = (-1 * requestedValue).ToString("X8");
                writeData("OW:0102:" + commandValue + "\r", "fast rotation speed");
            }
        }

        /// <summary>
        /// True whenever the delay time is positive, so a failed read (-1) counts as false. Setting
        /// it writes a delay of 1 or 0 through DelayTime, which does the checking and writing.
        /// </summary>
        public bool ActivationAfterShutdown
        {
            get => (delayTime > float.Epsilon);
            set
            {
                if (value)
                {
                    DelayTime = 1f;
                }
                else
                {
                    DelayTime = 0f;
                }
            }
        }

        /// <summary>
        /// Rounds to two decimals, then scales by 10^7 and truncates. For example, 1 becomes
        /// 10,000,000, hex 00989680, and the maximum of 6.55 stays within int range.
        /// </summary>
        public float DelayTime
        {
            get => delayTime;

            set
            {
                if (delayTime == value)
                {
                    return;
                }
                if (value < 0 || value > 6.55f)
                {
                    throw new ArgumentException(Resources.Exception_ValidateTimeDelayRelease);
                }
                value = (float)Math.Round(value, 2);

                delayTime = value;

                int requestedValue = (int)(value * Math.Pow(10, 7));
                string commandValue = requestedValue.ToString("X8");
                writeData("OW:0035:" + commandValue + "\r", "delay time");
            }
        }

        /// <summary>
        /// True whenever the hysteresis is positive. Setting it writes 10 or 0 through Hysteresis.
        /// </summary>
        public bool ActivationDuringRun
        {
            get => (hysteresis > float.Epsilon);
            set
            {
                if (value)
                {
                    Hysteresis = 10f;
                }
                else
                {
                    Hysteresis = 0f;
                }
            }
        }

        /// <summary>
        /// Accepts 0 to 200, rounds to one decimal and encodes times 4096 like the speeds. For
        /// example, 10 gives 40960, hex 0000A000.
        /// </summary>
        public float Hysteresis
        {
            get => hysteresis;

            set
            {
                if (hysteresis == value)
                {
                    return;
                }
                if (value < 0 || value > 200)
                {
                    throw new ArgumentException(Resources.Exception_ValidateRotationHysteresis);
                }
                value = (float)Math.Round(value, 1);

                hysteresis = value;

                int requestedValue = (int)Math.Round(value * 4096);
                string commandValue = requestedValue.ToString("X8");
                writeData("OW:00FA:" + commandValue + "\r", "hysteresis");
            }
        }

        /// <summary>
        /// Encoded as value times the square root of 2 times 65536, truncated, and readTorqueValue
        /// divides by the same factors. For example, 1 gives 92681 (hex 00016A09), which reads back
        /// as about 0.99999.
        /// </summary>
        public float TorqueNominalValue
        {
            get => torqueNominalValue;

            set
            {
                if (torqueNominalValue == value)
                {
                    return;
                }
                if (value < 0 || value > 2)
                {
                    throw new ArgumentException(Resources.Exception_ValidateTorqueNominalValue);
                }
                value = (float)Math.Round(value, 2);

                torqueNominalValue = value;

                int requestedValue = (int)(value * Math.Sqrt(2) * 65536);
                string commandValue = requestedValue.ToString("X8");
                writeData("OW:00D6:" + commandValue + "\r", "torque nominal value");
            }
        }

        /// <summary>
        /// Accepts 0 to 20, multiplies by 4096 and truncates. For example, 20 gives 81920, hex
        /// 00014000.
        /// </summary>
        public float RotationNominalValue
        {
            get => rotationNominalValue;

            set
            {
                if (rotationNominalValue == value)
                {
                    return;
                }
                if (value < 0 || value > 20)
                {
                    throw new ArgumentException(Resources.Exception_ValidateRotationNominalValue);
                }
                value = (float)Math.Round(value, 2);

                rotationNominalValue = value;

                int requestedValue = (int)(value * 4096);
                string commandValue = requestedValue.ToString("X8");
                writeData("OW:00F0:" + commandValue + "\r", "rotation nominal value");
            }
        }

        /// <summary>
        /// Accepts -10 to 10 and stores it with 16 fractional bits. Negative values rely on X8
        /// writing two's complement: -1 gives -65536, FFFF0000, which readVoltageValue's
        /// Convert.ToInt32 parses back to -65536.
        /// </summary>
        public float Offset
        {
            get => offset;
            set
            {
                if (offset == value)
                {
                    return;
                }
                if (value < -10 || value > 10)
                {
                    throw new ArgumentException(Resources.Exception_ValidateVoltage10_10);
                }
                value = (float)Math.Round(value, 2);

                offset = value;

                int requestedValue = (int)(value * 65536);
                string commandValue = requestedValue.ToString("X8");
                writeData("OW:0090:" + commandValue + "\r", "offset value");
            }
        }

        /// <summary>
        /// Accepts 0 to 10 and uses the same times-65536 encoding as Offset, with truncation. For
        /// example, 0.3 gives 19660.8, stored as 19660, hex 00004CCC.
        /// </summary>
        public float SecuredZero
        {
            get => securedZero;

            set
            {
                if (securedZero == value)
                {
                    return;
                }
                if (value < 0 || value > 10)
                {
                    throw new ArgumentException(Resources.Exception_ValidateVoltage0_10);
                }
                value = (float)Math.Round(value, 2);

                securedZero = value;

                int requestedValue = (int)(value * 65536);
                string commandValue = requestedValue.ToString("X8");
                writeData("OW:0092:" + commandValue + "\r", "secured zero value");
            }
        }

        /// <summary>
        /// Accepts 0 to 420 and scales by 10^7. The top value, 4,200,000,000, is beyond int range
        /// but fits a uint, so it is cast to uint here and readTimeValue parses it with
        /// Convert.ToUInt32.
        /// </summary>
        public float BrakeDelayReleaseTime
        {
            get => brakeDelayReleaseTime;

            set
            {
                if (brakeDelayReleaseTime == value)
                {
                    return;
                }
                if (value < 0 || value > 420)
                {
                    throw new ArgumentException(Resources.Exception_ValidateTimeDelay);
                }
                value = (float)Math.Round(value, 1);

                brakeDelayReleaseTime = value;

                uint requestedValue = (uint)(value * Math.Pow(10, 7));
                string commandValue = requestedValue.ToString("X8");
                writeData("OW:0033:" + commandValue + "\r", "brake delay release time");
            }
        }

        /// <summary>
        /// Uses the same range, rounding and unsigned 10^7 encoding as BrakeDelayReleaseTime, in
        /// register 0034.
        /// </summary>
        public float BrakeDelayLockTime
        {
            get => brakeDelayLockTime;

            set
            {
                if (brakeDelayLockTime == value)
                {
                    return;
                }
                if (value < 0 || value > 420)
                {
                    throw new ArgumentException(Resources.Exception_ValidateTimeDelay);
                }
                value = (float)Math.Round(value, 1);

                brakeDelayLockTime = value;

                uint requestedValue = (uint)(value * Math.Pow(10, 7));
                string commandValue = requestedValue.ToString("X8");
                writeData("OW:0034:" + commandValue + "\r", "brake delay lock time");
            }
        }

        /// <summary>
        /// Writing it calls setDriveOperatingType. In the non-continuous case that also forces the
        /// control type, control input and delay time.
        /// </summary>
        public OperatingType OperatingType
        {
            get => operatingType;

            set
            {
                if (operatingType == value)
                {
                    return;
                }

                operatingType = value;
                setDriveOperatingType();
            }
        }

        /// <summary>
        /// Changing it also resets the control input to AI0, both on the device and in the cache.
        /// </summary>
        public ControlType ControlType
        {
            get => controlType;

            set
            {
                if (controlType == value)
                {
                    return;
                }

                controlType = value;
                setControlType();
            }
        }

        public ControlInput ControlInput
        {
            get => controlInput;

            set
            {
                if (controlInput == value)
                {
                    return;
                }

                controlInput = value;
                setControlInput();
            }
        }

        /// <summary>
        /// The input lives in a different register depending on the current control type: 00EE for
        /// Rotation, 00D4 otherwise. Each branch writes one of two fixed words, chosen by whether
        /// the input is AI0.
        /// </summary>
        private void setControlInput()
        {
            if (controlType == ControlType.Rotation)
            {
                if (controlInput == ControlInput.AI0)
                {
                    writeData("OW:00EE:00000511\r", "control input");
                }
                else
                {
                    writeData("OW:00EE:00000542\r", "control input");
                }
            }
            else
            {
                if (controlInput == ControlInput.AI0)
                {
                    writeData("OW:00D4:00000551\r", "control input");
                }
                else
                {
                    writeData("OW:00D4:00000554\r", "control input");
                }
            }
        }

        /// <summary>
        /// Writes the mode word to 0030 and the AI0 input word for the new type. These match the
        /// words setControlInput writes for AI0, so setting the field below keeps the cache
        /// consistent without another write.
        /// </summary>
        private void setControlType()
        {
            if (controlType == ControlType.Rotation)
            {
                writeData("OW:0030:00000008\r", "control type");
                writeData("OW:00EE:00000511\r", "control type");
            }
            else
            {
                writeData("OW:0030:00000004\r", "control type");
                writeData("OW:00EE:00000510\r", "control type");
                writeData("OW:00D4:00000551\r", "control type");
            }
            controlInput = ControlInput.AI0;
        }

        /// <summary>
        /// The continuous case writes only 0095. Any other type also writes the Rotation mode word,
        /// the Rotation AI0 input word and a zero delay time, then updates the three fields
        /// directly, so no setter writes anything a second time.
        /// </summary>
        private void setDriveOperatingType()
        {
            if (operatingType == OperatingType.Continuous)
            {
                writeData("OW:0095:00000000\r", "operating type");
            }
            else
            {
                writeData("OW:0095:0000000F\r", "operating type");
                writeData("OW:0030:00000008\r", "operating type");
                writeData("OW:00EE:00000511\r", "operating type");
                writeData("OW:0035:00000000\r", "operating type");
                controlType = ControlType.Rotation;
                controlInput = ControlInput.AI0;
                delayTime = 0;
            }
        }

        /// <summary>
        /// Sends one write command and throws InvalidOperationException, with the context and the
        /// reply, when the reply lacks "OK!". Every property setter relies on this to report a
        /// rejected write.
        /// </summary>
        private void writeData(string command, string context)
        {
            string retVal = serialCommunication.SendCommand(command);
            if (!retVal.Contains("OK!"))
            {
                throw new InvalidOperationException("Error setting " + context + "! Errorcode: " + retVal);
            }
        }

        /// <summary>
        /// Returns -1 while the link is in Error or when the reply is empty, and caches nothing in
        /// that case, so later calls try again. A successful hex reply is parsed once and cached.
        /// </summary>
        public int GetSerialnumber()
        {
            if (inError())
            {
                return -1;
            }
            if (serialNumber.HasValue)
            {
                return serialNumber.Value;
            }

            string commandValue = serialCommunication.SendCommand("OR:0014\r");
            if (!string.IsNullOrEmpty(commandValue))
            {
                // Convert.ToInt32 with base 16 throws FormatException if the reply is not hex.
                serialNumber = Convert.ToInt32(commandValue, 16);
                return serialNumber.Value;
            }

            return -1;
        }

        /// <summary>
        /// Uses the same Error check, parsing and caching as GetSerialnumber, for register 0182.
        /// </summary>
        public int GetSerialnumbereepos()
        {
            if (inError())
            {
                return -1;
            }
            if (serialNumbereepos.HasValue)
            {
                return serialNumbereepos.Value;
            }

            string commandValue = serialCommunication.SendCommand("OR:0182\r");
            if (!string.IsNullOrEmpty(commandValue))
            {
                serialNumbereepos = Convert.ToInt32(commandValue, 16);
                return serialNumbereepos.Value;
            }

            return -1;
        }

        /// <summary>
        /// Unlike the serial-number readers, this does not check for Error first. The raw value is
        /// divided by 10 with integer division: for example, 1000 gives 100 and 15 gives 1.
        /// </summary>
        public int GetCycleTimeCurrent()
        {
            if (cycleTimeCurrent.HasValue)
            {
                return cycleTimeCurrent.Value;
            }

            string commandValue = serialCommunication.SendCommand("OR:0000\r");
            if (!string.IsNullOrEmpty(commandValue))
            {
                cycleTimeCurrent = Convert.ToInt32(commandValue, 16) / 10;
                return cycleTimeCurrent.Value;
            }

            return -1;
        }

        /// <summary>
        /// Uses the same read, divide-by-ten and caching as GetCycleTimeCurrent, for register 0001.
        /// </summary>
        public int GetCycleTimeSpeed()
        {
            if (cycleTimeSpeed.HasValue)
            {
                return cycleTimeSpeed.Value;
            }

            string commandValue = serialCommunication.SendCommand("OR:0001\r");
            if (!string.IsNullOrEmpty(commandValue))
            {
                cycleTimeSpeed = Convert.ToInt32(commandValue, 16) / 10;
                return cycleTimeSpeed.Value;
            }

            return -1;
        }

        /// <summary>
        /// Uses the same read, divide-by-ten and caching as GetCycleTimeCurrent, for register 0002.
        /// </summary>
        public int GetCycleTimePosition()
        {
            if (cycleTimePosition.HasValue)
            {
                return cycleTimePosition.Value;
            }

            string commandValue = serialCommunication.SendCommand("OR:0002\r");
            if (!string.IsNullOrEmpty(commandValue))
            {
                cycleTimePosition = Convert.ToInt32(commandValue, 16) / 10;
                return cycleTimePosition.Value;
            }

            return -1;
        }

        /// <summary>
        /// Not cached: each call queries register 0012 again and returns the raw value, or -1 on
        /// Error or an empty reply.
        /// </summary>
        public int GetOperationTime()
        {
            if (inError())
            {
                return -1;
            }

            string commandValue = serialCommunication.SendCommand("OR:0012\r");
            if (!string.IsNullOrEmpty(commandValue))
            {
                return Convert.ToInt32(commandValue, 16);
            }

            return -1;
        }

        /// <summary>
        /// Uses a 5000 ms timeout and reports success only when the reply contains "DONE".
        /// </summary>
        public bool Save()
        {
            string answer = serialCommunication.SendCommand("SAVE!\r", 5000);
            return answer.Contains("DONE");
        }

        /// <summary>
        /// Clears the cached error list first, so the next GetErrors reads the device again.
        /// </summary>
        public bool ResetErrors()
        {
            errorList = null;
            string answer = serialCommunication.SendCommand("SQT+\r", 2000);
            // The event is raised on a thread-pool thread whether or not the reset succeeded, so
            // handlers cannot assume the caller's thread or a successful reset.
            ThreadPool.QueueUserWorkItem(obj =>
            {
                ErrorsResetted?.Invoke(this, EventArgs.Empty);
            });
            return answer.Contains("CQT+");
        }

        /// <summary>
        /// Cached only once it is non-empty. getVersionInfos returns empty on Error or an empty
        /// reply, so those cases are read again on the next call.
        /// </summary>
        public string GetDeviceRevision()
        {
            if (string.IsNullOrEmpty(deviceRevision))
            {
                deviceRevision = getVersionInfos("OR:0015\r");
            }
            return deviceRevision;
        }

        /// <summary>
        /// Uses the same cache-when-non-empty pattern as GetDeviceRevision, for register 0019.
        /// </summary>
        public string GetBootloaderVersion()
        {
            if (string.IsNullOrEmpty(bootLoaderVersion))
            {
                bootLoaderVersion = getVersionInfos("OR:0019\r");
            }
            return bootLoaderVersion;
        }

        public string GetFirmwareVersion()
        {
            if (string.IsNullOrEmpty(firmwareVersion))
            {
                firmwareVersion = getVersionInfos("OR:0026\r");
            }
            return firmwareVersion;
        }

        public string GetFirmwareSoftwareVersion()
        {
            if (string.IsNullOrEmpty(firmwareSoftwareVersion))
            {
                firmwareSoftwareVersion = getVersionInfos("OR:0017\r");
            }
            return firmwareSoftwareVersion;
        }

        public string GetCustomerApplicationVersion()
        {
            if (string.IsNullOrEmpty(customerApplicationVersion))
            {
                customerApplicationVersion = getVersionInfos("OR:0018\r");
            }
            return customerApplicationVersion;
        }

        /// <summary>
        /// Combines two 32-bit error words into error numbers 0 to 63. The list is cached only if
        /// the link is not in Error after the reads; otherwise the partial list is returned but not
        /// kept.
        /// </summary>
        public IEnumerable<int> GetErrors()
        {
            if (errorList != null)
            {
                return errorList;
            }

            List<int> errors = new List<int>();
            readErrors(errors, "OR:0070\r", 0);
            readErrors(errors, "OR:0071\r", 32);
            if (!inError())
            {
                errorList = errors;
            }
            return errors;
        }

        /// <summary>
        /// Adds the offset plus the index of every set bit. For example, reply 00000005 with offset
        /// 32 adds 32 and 34. Bit 31 is covered because 1 &lt;&lt; 31 is int.MinValue and still
        /// masks that bit, and FFFFFFFF parses to -1 with all 32 bits set.
        /// </summary>
        private void readErrors(List<int> errorList, string command, int offset)
        {
            if (inError())
            {
                return;
            }

            string commandValue = serialCommunication.SendCommand(command);
            if (!string.IsNullOrEmpty(commandValue))
            {
                int errorValue = Convert.ToInt32(commandValue, 16);
                for (int bitNumber = 0; bitNumber < 32; bitNumber++)
                {
                    if ((errorValue & (1 << bitNumber)) != 0)
                    {
                        errorList.Add(bitNumber + offset);
                    }
                }
            }
        }

        private bool inError()
        {
            return (serialCommunication.State == State.Error);
        }

        /// <summary>
        /// Splits the reply into two four-digit hex halves joined by a dot, so 00010002 gives
        /// "1.2". A non-empty reply shorter than eight characters makes Substring throw.
        /// </summary>
        private string getVersionInfos(string command)
        {
            if (inError())
            {
                return string.Empty;
            }

            string commandValue = serialCommunication.SendCommand(command);
            if (!string.IsNullOrEmpty(commandValue))
            {
                int firstPart = Convert.ToInt32(commandValue.Substring(0, 4), 16);
                int secondPart = Convert.ToInt32(commandValue.Substring(4, 4), 16);
                return firstPart + "." + secondPart;
            }
            return string.Empty;
        }

        /// <summary>
        /// Only an exact 00000000 reply maps to Continuous. Error, an empty reply or any other
        /// value gives TwoStage, matching the word setDriveOperatingType writes for Continuous.
        /// </summary>
        private OperatingType readOperatingType()
        {
            if (inError())
            {
                return OperatingType.TwoStage;
            }

            string commandValue = serialCommunication.SendCommand("OR:0095\r");
            if (!string.IsNullOrEmpty(commandValue) &&
               (commandValue == "00000000"))
            {
                return OperatingType.Continuous;
            }

            return OperatingType.TwoStage;
        }

        /// <summary>
        /// Only 00000004, the word setControlType writes for torque, maps to Torque. Every other
        /// outcome defaults to Rotation.
        /// </summary>
        private ControlType readControlType()
        {
            if (inError())
            {
                return ControlType.Rotation;
            }

            string commandValue = serialCommunication.SendCommand("OR:0030\r");
            if (!string.IsNullOrEmpty(commandValue) &&
                (commandValue == "00000004"))
            {
                return ControlType.Torque;
            }

            return ControlType.Rotation;
        }

        /// <summary>
        /// Queries 00EE or 00D4 depending on the cached controlType, so Open must set controlType
        /// first. Only the CAN words that setControlInput writes are recognised; anything else
        /// gives AI0.
        /// </summary>
        private ControlInput readControlInput()
        {
            if (inError())
            {
                return ControlInput.AI0;
            }

            string commandValue = string.Empty;
            if (controlType == ControlType.Rotation)
            {
                commandValue = serialCommunication.SendCommand("OR:00EE\r");
                if (!string.IsNullOrEmpty(commandValue) &&
                    (commandValue == "00000542"))
                {
                    return ControlInput.CAN;
                }
            }
            else
            {
                commandValue = serialCommunication.SendCommand("OR:00D4\r");
                if (!string.IsNullOrEmpty(commandValue) &&
                    (commandValue == "00000554"))
                {
                    return ControlInput.CAN;
                }
            }

            return ControlInput.AI0;
        }

        /// <summary>
        /// A failed read gives 0. A later LimitSwitch write then sends a word with nothing but, at
        /// most, bit 2 set.
        /// </summary>
        private uint readLimitSwitch()
        {
            if (inError())
            {
                return 0;
            }

            string commandValue;
            // readSecuredData returns true on failure (an empty reply), so this branch is the
            // error path.
            if (readSecuredData("OR:0094\r", out commandValue))
            {
                logger.Debug("Reading limti switch value failed: " + commandValue);
                return 0;
            }
            return Convert.ToUInt32(commandValue, 16);
        }

        /// <summary>
        /// Reverses the times-256 setter encoding; for example, 00001900 (6400) gives 25. Returns
        /// -1 on Error or an empty reply.
        /// </summary>
        private float readAccelerationValue(string command)
        {
            if (inError())
            {
                return -1f;
            }

            string commandValue;
            if (readSecuredData(command, out commandValue))
            {
                logger.Debug("Reading acceleration value failed: " + commandValue);
                return -1f;
            }
            return (Convert.ToInt32(commandValue, 16) / 256f);
        }

        /// <summary>
        /// Divides the signed value by 4096. For example, 0000A000 gives 10, and FFFF6000 gives
        /// -10.
        /// </summary>
        private float readRotationValue(string command)
        {
            if (inError())
            {
                return -1f;
            }

            string commandValue;
            if (readSecuredData(command, out commandValue))
            {
                logger.Debug("Reading rotation value failed: " + commandValue);
                return -1f;
            }
            return (Convert.ToInt32(commandValue, 16) / 4096f);
        }

        /// <summary>
        /// Returns true when the reply is null or empty, which means failure. The reply is handed
        /// back through answer either way, so callers can log it.
        /// </summary>
        private bool readSecuredData(string command, out string answer)
        {
            answer = serialCommunication.SendCommand(command);
            return (string.IsNullOrEmpty(answer));
        }

        /// <summary>
        /// Parses unsigned and then divides by 10^7, so raw brake delays up to 4,200,000,000 decode
        /// correctly; for example, 00989680 gives 1.
        /// </summary>
        private float readTimeValue(string command)
        {
            if (inError())
            {
                return -1f;
            }

            string commandValue;
            if (readSecuredData(command, out commandValue))
            {
                logger.Debug("Reading time value failed: " + commandValue);
                return -1f;
            }

            return (float)(Convert.ToUInt32(commandValue, 16) / Math.Pow(10, 7));
        }

        /// <summary>
        /// Reverses the torque encoding by dividing by the square root of 2 and by 65536.
        /// Truncation in the setter can leave the read-back value slightly below what was set.
        /// </summary>
        private float readTorqueValue()
        {
            if (inError())
            {
                return -1f;
            }

            string commandValue;
            if (readSecuredData("OR:00D6\r", out commandValue))
            {
                logger.Debug("Reading torque value failed: " + commandValue);
                return -1f;
            }
            return (float)(Convert.ToInt32(commandValue, 16) / Math.Sqrt(2) / 65536);
        }

        /// <summary>
        /// Divides the signed value by 65536, so FFFF0000 gives -1 and 00004CCC gives about
        /// 0.29999.
        /// </summary>
        private float readVoltageValue(string command)
        {
            if (inError())
            {
                return -1f;
            }

            string commandValue;
            if (readSecuredData(command, out commandValue))
            {
                logger.Debug("Reading voltage value failed: " + commandValue);
                return -1f;
            }

            return (Convert.ToInt32(commandValue, 16) / 65536f);
        }

        /// <summary>
        /// True only for a successful read whose reply is exactly 00000001, the word the
        /// CanOpenActive setter writes when enabling.
        /// </summary>
        private bool readCanOpenActive()
        {
            if (inError())
            {
                return false;
            }

            string commandValue;
            return (!readSecuredData("OR:0144\r", out commandValue) && (commandValue == "00000001"));
        }

        /// <summary>
        /// Only 00000002, the word the ControllerRelease setter writes for the non-DIN9 case, maps
        /// to DIN9_CANOPEN.
        /// </summary>
        private ControllerRelease readControllerRelease()
        {
            if (inError())
            {
                return ControllerRelease.DIN9;
            }

            string commandValue;
            if (!readSecuredData("OR:0036\r", out commandValue) && (commandValue == "00000002"))
            {
                return ControllerRelease.DIN9_CANOPEN;
            }

            return ControllerRelease.DIN9;
        }

        /// <summary>
        /// Returns 0 on Error or an empty reply; otherwise the raw number is reinterpreted as
        /// unsigned.
        /// </summary>
        private uint readBaseNodeValue()
        {
            if (inError())
            {
                return 0;
            }

            string commandValue;
            if (readSecuredData("OR:0142\r", out commandValue))
            {
                logger.Debug("Reading base node value failed: " + commandValue);
                return 0;
            }

            return (uint)Convert.ToInt32(commandValue, 16);
        }

        /// <summary>
        /// Casts the raw number to the enum without checking it, so a number with no named member
        /// is kept as an unnamed enum value.
        /// </summary>
        private CAN_BaudRate readBaudRate()
        {
            if (inError())
            {
                return CAN_BaudRate.Baud_125;
            }

            string commandValue;
            if (readSecuredData("OR:0143\r", out commandValue))
            {
                logger.Debug("Reading baudrate value failed: " + commandValue);
                return CAN_BaudRate.Baud_125;
            }

            return (CAN_BaudRate)Convert.ToInt32(commandValue, 16);
        }

        /// <summary>
        /// Writes 1 to register 001A and reports whether the drive answered "OK!". Unlike
        /// writeData, it returns false instead of throwing.
        /// </summary>
        public bool DetectOffset()
        {
            string answer = serialCommunication.SendCommand("OW:001A:00000001\r");
            return answer.Contains("OK!");
        }

        /// <summary>
        /// Not cached: true when the reply to register 0085 contains the word 0000FE00.
        /// </summary>
        public bool IsControllerReleased()
        {
            string answer = serialCommunication.SendCommand("OR:0085\r");
            return (answer.Contains("0000FE00"));
        }

        public State CurrentState => serialCommunication.State;

        /// <summary>
        /// Handlers are attached directly to the serial link's event, so the sender they receive is
        /// whatever that object passes.
        /// </summary>
        public event EventHandler StateChanged
        {
            add
            {
                serialCommunication.StateChanged += value;
            }

            remove
            {
                serialCommunication.StateChanged -= value;
            }
        }

        /// <summary>
        /// Applies default settings on a worker task through the public setters, so each value gets
        /// the same validation, equality guard and write. The first exception stops the sequence,
        /// is logged and yields false; settings already written stay on the device.
        /// </summary>
        public async Task<bool> ResetValues()
        {
            return await Task.Factory.StartNew(() =>
            {
                try
                {
                    // Operating type comes first because its TwoStage path itself writes the
                    // control type, input and delay, so the next two lines often find nothing to
                    // change.
                    this.OperatingType = OperatingType.TwoStage;

                    this.ControlType = ControlType.Rotation;
                    this.ControlInput = ControlInput.AI0;

                    AccelerationR1 = 25f;
                    BrakeR2 = 25f;
                    BrakeFastStop = 100f;
                    BrakeEndswitch = 100f;

                    // The speed order satisfies the slow-not-above-fast checks whenever the cached
                    // fast speed is at least 2. Slow 2 is the minimum, so fast 50 cannot fall
                    // below it, and then slow 10 is under 50.
                    SlowRotationSpeed = 2f;
                    FastRotationSpeed = 50f;
                    SlowRotationSpeed = 10f;

                    // Goes through DelayTime with 1, undoing the zero delay that the TwoStage
                    // operating type may have written.
                    ActivationAfterShutdown = true;
                    Hysteresis = 0f;
                    RotationNominalValue = 20f;
                    TorqueNominalValue = 1f;
                    Offset = 0f;
                    SecuredZero = 0.3f;
                    BrakeDelayReleaseTime = 0f;
                    BrakeDelayLockTime = 0f;

                    // CAN settings come last; each is written only if it differs from the value
                    // Open read.
                    CanOpenActive = false;
                    this.ControllerRelease = ControllerRelease.DIN9;
                    BaseNodeNumber = 1;
                    BaudRate = CAN_BaudRate.Baud_125;

                    // Raised synchronously on the worker thread, and only after every setting
                    // succeeded.
                    ValuesResetted?.Invoke(this, EventArgs.Empty);
                    logger.Info("Reset values successful");
                    return true;
                }
                catch (Exception ex)
                {
                    logger.Error("Error reset values: " + ex.Message, ex);
                    return false;
                }
            });
        }

        /// <summary>
        /// Derived each time from the cached raw word, so it reflects the last value read or
        /// written, not a fresh device read.
        /// </summary>
        public LimitSwitch LimitSwitch
        {
            get
            {
                if ((limitSwitchValue & closedLimitSwitch) == closedLimitSwitch)
                {
                    return LimitSwitch.NormallyOpen;
                }

                return LimitSwitch.NormallyClosed;
            }

            set
            {
                // Compares through the getter, so only a real change toggles bit 2 with XOR. For
                // example, 00000010 becomes 00000014, and the full word with its other bits
                // untouched is written to 0094.
                if (LimitSwitch != value)
                {
                    limitSwitchValue = limitSwitchValue ^ closedLimitSwitch;
                    string commandValue = limitSwitchValue.ToString("X8");
                    writeData("OW:0094:" + commandValue + "\r", "Limit Switch");
                }
            }
        }

        /// <summary>
        /// The field is updated only after the writes succeed. Turning CANopen off while the input
        /// is CAN also writes the non-continuous operating word to 0095 and caches TwoStage, but
        /// the cached control input stays CAN.
        /// </summary>
        public bool CanOpenActive
        {
            get { return canOpenActive; }

            set
            {
                if (value != canOpenActive)
                {
                    if (value)
                    {
                        writeData("OW:0144:00000001\r", "Activate CanOpen");
                    }
                    else
                    {
                        writeData("OW:0144:00000000\r", "Activate CanOpen");
                        if (controlInput == ControlInput.CAN)
                        {
                            writeData("OW:0095:0000000F\r", "Activate CanOpen");
                            operatingType = OperatingType.TwoStage;
                        }
                    }
                    canOpenActive = value;
                }
            }
        }

        /// <summary>
        /// Writes 0 to 0036 for DIN9 and 2 for any other value, and updates the cache only after
        /// the write succeeds.
        /// </summary>
        public ControllerRelease ControllerRelease
        {
            get { return controllerRelease; }
            set
            {
                if (value != controllerRelease)
                {
                    if (value == ControllerRelease.DIN9)
                    {
                        writeData("OW:0036:00000000\r", "Controller Release");
                    }
                    else
                    {
                        writeData("OW:0036:00000002\r", "Controller Release");
                    }
                    controllerRelease = value;
                }
            }
        }

        /// <summary>
        /// Accepts 0 to 127, since the type is unsigned, and checks the range only when the value
        /// differs. For example, 1 is written as 00000001.
        /// </summary>
        public uint BaseNodeNumber
        {
            get { return baseNodeNumber; }
            set
            {
                if (baseNodeNumber != value)
                {
                    if (value < 0 || value > 127)
                    {
                        throw new ArgumentOutOfRangeException("BaseNodeNumber");
                    }

                    string commandValue = value.ToString("X8");
                    writeData("OW:0142:" + commandValue + "\r", "Base Node Number");
                    baseNodeNumber = value;
                }
            }
        }

        /// <summary>
        /// Writes the enum's underlying integer as eight hex digits, the same form readBaudRate
        /// casts back.
        /// </summary>
        public CAN_BaudRate BaudRate
        {
            get { return baudRate; }
            set
            {
                if (baudRate != value)
                {
                    int valueRaw = (int)value;
                    string commandValue = valueRaw.ToString("X8");
                    writeData("OW:0143:" + commandValue + "\r", "Baudrate");
                    baudRate = value;
                }
            }
        }

        /// <summary>
        /// Disposes the serial link; the cached fields remain but no further commands can be sent
        /// through it.
        /// </summary>
        public void Dispose()
        {
            serialCommunication.Dispose();
        }
    }
}
