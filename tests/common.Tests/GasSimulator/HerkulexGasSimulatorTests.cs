/*
 * Drives the HerkulexGasSimulator over a PtyPair whose device end is held by a ServoBus that
 * answers only for the servo ids it is given. Each servo's angle is checked twice: as the
 * simulator reads it, and as the step count the bus holds. InitAll or Connect must run before any
 * Simulate call. The tests cover a gas move with a blocked-sound move, a servo id the bus does not
 * answer for, and an overload that only ResetOptical clears.
 */
using System;
using common.GasSimulator;
using common.GasSimulator.Herkulex;
using common.Tests.Support;
using HerkulexServos;
using Xunit;

namespace common.Tests.GasSimulator
{
    public class HerkulexGasSimulatorTests
    {
        /// <summary>
        /// The angle of one servo position step; positions are compared in whole steps of this
        /// size.
        /// </summary>
        private const double DegreesPerStep = 0.325;

        public HerkulexGasSimulatorTests()
        {
            Registrations.EnsureRegistered();
        }

        /// <summary>
        /// Passes only when the reported angle is the step at or just below the target and equals
        /// the bus's step count times the step size. For example, for 170 degrees, 523 steps give
        /// 169.975, which lies inside 169.675 to 170.
        /// </summary>
        private static void AssertAt(double degrees, HerkulexServo servo, ServoBus bus, byte id)
        {
            var position = servo.GetPosition();
            Assert.InRange(position, degrees - DegreesPerStep, degrees);
            Assert.Equal(bus.Position(id) * DegreesPerStep, position, 6);
        }

        [Fact]
        public void GasAndBlockedSoundLeaveEachServoWhereTheSimulatorAsks()
        {
            // the line is cut first, so that no read stays pending on the closed port (see PtyPair)
            var pty = new PtyPair();
            using (var sim = new HerkulexGasSimulator(pty.HostPort))
            using (var bus = new ServoBus(pty.DevicePort, HerkulexServo.OpticalServoId, HerkulexServo.UltraSonicServoId))
            using (pty)
            {
                // InitAll puts the optical servo at 170 degrees and the ultrasonic one at 70, as
                // the two checks after it confirm.
                sim.InitAll();
                AssertAt(170, sim.OpticalServo, bus, HerkulexServo.OpticalServoId);
                AssertAt(70, sim.UltrasonicServo, bus, HerkulexServo.UltraSonicServoId);

                sim.Simulate(eGas.Gas);
                sim.Simulate(eSound.Blocked);

                Assert.Equal(eGas.Gas, sim.CurrentGas);
                Assert.Equal(eSound.Blocked, sim.CurrentSound);
                AssertAt(20, sim.OpticalServo, bus, HerkulexServo.OpticalServoId);
                AssertAt(20, sim.UltrasonicServo, bus, HerkulexServo.UltraSonicServoId);
            }
        }

        [Fact]
        public void AServoThatDoesNotAnswerFailsItsCall()
        {
            // the line is cut first, so that no read stays pending on the closed port (see PtyPair)
            var pty = new PtyPair();
            // The bus is given only the optical id, so a command to the ultrasonic servo gets no
            // answer.
            using (var sim = new HerkulexGasSimulator(pty.HostPort))
            using (new ServoBus(pty.DevicePort, HerkulexServo.OpticalServoId))
            using (pty)
            {
                sim.Connect();

                Assert.Throws<TimeoutException>(() => sim.Simulate(eSound.Blocked));
                // A failed move leaves CurrentSound at Undefined rather than recording the
                // requested state.
                Assert.Equal(eSound.Undefined, sim.CurrentSound);
            }
        }

        [Fact]
        public void AnOverloadedServoFailsItsMoveUntilItIsReset()
        {
            // the line is cut first, so that no read stays pending on the closed port (see PtyPair)
            var pty = new PtyPair();
            using (var sim = new HerkulexGasSimulator(pty.HostPort))
            using (var bus = new ServoBus(pty.DevicePort, HerkulexServo.OpticalServoId, HerkulexServo.UltraSonicServoId))
            using (pty)
            {
                sim.Connect();
                bus.Overload(HerkulexServo.OpticalServoId);

                // Assert.Throws matches the exact type, so the overload must surface as a plain
                // Exception, not a subclass of it.
                Assert.Throws<Exception>(() => sim.Simulate(eGas.Gas));

                // After ResetOptical the same move succeeds and lands the optical servo at 20
                // degrees.
                sim.ResetOptical();
                sim.Simulate(eGas.Gas);
                AssertAt(20, sim.OpticalServo, bus, HerkulexServo.OpticalServoId);
            }
        }
    }
}
