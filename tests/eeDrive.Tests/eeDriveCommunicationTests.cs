/*
 * Runs eeDriveCommunication against an eeDriveDevice that answers the drive protocol from a
 * register map over a pseudo-terminal: each test seeds registers, opens the drive on the device's
 * PortName, then compares decoded properties or written registers with scaled values. The expected
 * numbers fix the scaling: accelerations times 256, rotation speeds times 4096, times in 10^7
 * counts per second (5000000 is 0.5 s), and torque and offset as 16.16 fixed point.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using bradalio.Communication;
using Stubs;
using Xunit;

namespace eeDrive.Tests
{
    public class eeDriveCommunicationTests : IDisposable
    {
        /// <summary>
        /// xUnit creates the class anew for each test, so every test starts with a new device, an
        /// empty register map and a fresh terminal.
        /// </summary>
        private readonly eeDriveDevice device = new eeDriveDevice();

        private eeDriveCommunication drive;

        public void Dispose()
        {
            drive?.Dispose();
            device.Dispose();
        }

        private eeDriveCommunication open()
        {
            // Every test seeds 0x14 with 123456, the serial number that GetSerialnumber is
            // expected to return.
            device[0x14] = 123456;
            drive = new eeDriveCommunication(device.PortName);
            drive.Open();
            return drive;
        }

        [Fact]
        public void OpenReadsAndDecodesTheDrivesValues()
        {
            device[0xF3] = 50 * 256;
            device[0xF8] = 100 * 256;
            device[0xFE] = 10 * 4096;
            device[0x103] = 40 * 4096;
            device[0x35] = 5000000;
            // Torque: 1.5 × √2 × 65536 ≈ 139022 is expected to decode to 1.5 within four decimals.
            device[0xD6] = (uint)(1.5 * Math.Sqrt(2) * 65536);
            device[0x90] = unchecked((uint)-65536);
            device[0x94] = 4;
            device[0x30] = 4;
            device[0xD4] = 0x554;
            device[0x144] = 1;
            device[0x36] = 2;
            device[0x142] = 5;
            device[0x143] = 2;

            open();

            Assert.Equal(State.Stopped, drive.CurrentState);
            Assert.Equal(123456, drive.GetSerialnumber());
            Assert.Equal(50f, drive.AccelerationR1);
            Assert.Equal(100f, drive.BrakeFastStop);
            Assert.Equal(10f, drive.SlowRotationSpeed);
            // Fast speed is expected as slow plus register 0x103: 10 + 40 = 50.
            Assert.Equal(50f, drive.FastRotationSpeed);
            Assert.Equal(0.5f, drive.DelayTime, 4);
            Assert.Equal(1.5f, drive.TorqueNominalValue, 4);
            Assert.Equal(-1f, drive.Offset);
            Assert.Equal(LimitSwitch.NormallyOpen, drive.LimitSwitch);
            Assert.Equal(OperatingType.Continuous, drive.OperatingType);
            Assert.Equal(ControlType.Torque, drive.ControlType);
            Assert.Equal(ControlInput.CAN, drive.ControlInput);
            Assert.True(drive.CanOpenActive);
            Assert.Equal(ControllerRelease.DIN9_CANOPEN, drive.ControllerRelease);
            Assert.Equal(5u, drive.BaseNodeNumber);
            Assert.Equal(CAN_BaudRate.Baud_500, drive.BaudRate);
        }

        [Fact]
        public void SettersWriteTheirRegistersWithinTheirRanges()
        {
            open();

            drive.AccelerationR1 = 50;
            Assert.Equal(0x3200u, device[0xF3]);
            // One acceleration setting writes both 0xF3 and 0xF5 with 50 × 256 = 0x3200.
            Assert.Equal(0x3200u, device[0xF5]);
            // 250 is refused, and the throw leaves 0xF3 at its earlier value.
            Assert.Throws<ArgumentException>(() => drive.AccelerationR1 = 250);
            Assert.Equal(0x3200u, device[0xF3]);

            drive.FastRotationSpeed = 50;
            drive.SlowRotationSpeed = 10;
            Assert.Equal(10u * 4096, device[0xFE]);
            // Setting slow to 10 stores +10 × 4096 in 0xFE and −10 × 4096 in 0xFD, and keeps fast
            // at 50 by rewriting 0x103 as 50 − 10 = 40 steps of 4096.
            Assert.Equal(unchecked((uint)(-10 * 4096)), device[0xFD]);
            Assert.Equal(40u * 4096, device[0x103]);
            Assert.Throws<ArgumentException>(() => drive.SlowRotationSpeed = 60);
            Assert.Throws<ArgumentException>(() => drive.FastRotationSpeed = 5);
            Assert.Equal(10u * 4096, device[0xFE]);
            Assert.Equal(40u * 4096, device[0x103]);
        }

        [Fact]
        public void LimitSwitchControlAndCanOpenSettersWriteTheirRules()
        {
            device[0x94] = 4 | 1;
            device[0xEE] = 0x542;
            device[0x144] = 1;
            open();

            drive.LimitSwitch = LimitSwitch.NormallyClosed;
            // Starting from 5, the register is expected to read 1 after choosing normally closed.
            Assert.Equal(1u, device[0x94]);

            drive.CanOpenActive = false;
            Assert.Equal(0u, device[0x144]);
            Assert.Equal(0xFu, device[0x95]);

            drive.ControlType = ControlType.Torque;
            Assert.Equal(4u, device[0x30]);
            Assert.Equal(0x551u, device[0xD4]);

            // Node number 128 is refused before anything is written, so 0x142 keeps the device's
            // default 0.
            Assert.Throws<ArgumentOutOfRangeException>(() => drive.BaseNodeNumber = 128);
            Assert.Equal(0u, device[0x142]);
        }

        [Fact]
        public async Task WritesThatChangeOtherValuesKeepWhatTheyWrote()
        {
            device[0x95] = 0;
            device[0x35] = 10000000;
            device[0x30] = 8;
            device[0xEE] = 0x542;
            device[0x103] = 25 * 4096;
            open();

            drive.ControlType = ControlType.Torque;
            drive.ControlInput = ControlInput.CAN;
            // Torque followed by CAN must end at 0x554 in 0xD4, so the second setter keeps what
            // the first wrote there.
            Assert.Equal(0x554u, device[0xD4]);

            Assert.True(await drive.ResetValues());
            Assert.Equal(10000000u, device[0x35]);
        }

        [Fact]
        public void BrakeDelaysAboveTheSignedRangeAreStoredAndReadUnsigned()
        {
            open().BrakeDelayLockTime = 300;
            // 300 s × 10^7 = 3,000,000,000 = 0xB2D05E00, above int.MaxValue (2,147,483,647), so
            // the value must be written and read as unsigned.
            Assert.Equal(0xB2D05E00u, device[0x34]);

            // The first drive is disposed so that a new one can open the terminal again, and it
            // must read back the same 300.
            drive.Dispose();
            Assert.Equal(300f, open().BrakeDelayLockTime);
        }

        [Fact]
        public void ErrorsAreDecodedAndReset()
        {
            // Bits 1 and 3 of 0x70 and bit 0 of 0x71 are expected as errors 1, 3 and 32, so the
            // second register counts from 32.
            device[0x70] = 0b1010;
            device[0x71] = 1;
            open();
            using ManualResetEventSlim resetted = new ManualResetEventSlim();
            drive.ErrorsResetted += (sender, e) => resetted.Set();

            Assert.Equal(new[] { 1, 3, 32 }, drive.GetErrors());

            Assert.True(drive.ResetErrors());
            // The event is awaited with a 2 s limit instead of being assumed raised when
            // ResetErrors returns.
            Assert.True(resetted.Wait(2000));
            Assert.Equal(0u, device[0x70]);
            Assert.Empty(drive.GetErrors());
        }

        [Fact]
        public async Task ResetValuesSaveOffsetAndVersions()
        {
            // 0x00010002 holds 1 in the upper and 2 in the lower 16 bits and is expected as
            // version "1.2".
            device[0x26] = 0x00010002;
            device[0xFE] = 5 * 4096;
            device[0x103] = 25 * 4096;
            open();
            bool valuesResetted = false;
            drive.ValuesResetted += (sender, e) => valuesResetted = true;

            Assert.True(await drive.ResetValues());
            Assert.True(valuesResetted);
            Assert.Equal(25u * 256, device[0xF3]);
            Assert.Equal(0xFu, device[0x95]);
            Assert.Equal(10u * 4096, device[0xFE]);
            Assert.Equal(40u * 4096, device[0x103]);
            Assert.Equal((uint)CAN_BaudRate.Baud_125, device[0x143]);
            Assert.Equal(1u, device[0x142]);

            Assert.True(drive.Save());
            Assert.True(drive.DetectOffset());
            Assert.Equal(1u, device[0x1A]);
            Assert.Equal("1.2", drive.GetFirmwareVersion());
        }

        [Fact]
        public void MissingPortOrSilentDriveAreReported()
        {
            using (eeDriveCommunication missing = new eeDriveCommunication("/dev/ttyNoSuchPort"))
            {
                missing.Open();
                Assert.Equal(State.Error, missing.CurrentState);
                // A drive whose port failed to open reports −1 as its serial number.
                Assert.Equal(-1, missing.GetSerialnumber());
            }

            open();
            device.Dispose();
            // Once the device is gone, a setter is expected to throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => drive.AccelerationR1 = 10);
        }
    }
}
