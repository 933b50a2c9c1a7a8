using System;
using System.Collections;
using UnityEngine;
using CyroNor.TunerLife.Net;

namespace CyroNor.TunerLife
{
	/// <summary>
	/// The player's car in a race. From the start until the finish line, while Throttle is held, its
	/// speed grows from the current car's tuned power and mass up to its top speed; off the throttle
	/// it slows. A car with nitro fires it once, when the throttle is first held. It keeps the
	/// distance in RaceState and a log sample each tenth of a second.
	/// </summary>
	public class CarPlayerController : MonoBehaviour
	{
		public const float WATTS_PER_HP = 735.5f;
		/// <summary>The tyres' grip: at most 0.8 g.</summary>
		public const float MAX_ACCELERATION = 9.81f * 0.8f;
		/// <summary>Off the throttle, in m/s².</summary>
		public const float COAST_DECELERATION = 1f;
		public const float SPEED_100KMH = 100f / 3.6f;
		public const float LOG_INTERVAL = 0.1f;

		public bool Throttle;
		public RaceCarParameters parameters = new RaceCarParameters();
		/// <summary>In m/s².</summary>
		public float acceleration;
		public int rpm;
		/// <summary>Samples of {time (ms), distance (m), speed (m/s)}, sent with Race.Finish.</summary>
		public ArrayList log = new ArrayList();

		private float mNextLogTime;
		private float mNitroEndTime;

		/// <summary>While the nitro burns.</summary>
		public bool Nitro
		{
			get { return parameters.NitroUsed && RaceState.RaceTime < mNitroEndTime; }
		}

		/// <summary>
		/// The acceleration of a car of that power (hp) and mass (kg) at the speed (m/s), with the
		/// throttle held.
		/// </summary>
		public static float Acceleration(float power, float mass, float speed)
		{
			return Mathf.Min(MAX_ACCELERATION, power * WATTS_PER_HP / (mass * Mathf.Max(speed, 1f)));
		}

		void Update()
		{
			if (!RaceState.mRaceStarted || RaceState.mRaceFinished) return;

			DC_CarData car = Player.instance.currentCar;
			Race race = Global.Server.Race;
			if (Throttle && !parameters.NitroUsed && Convert.ToBoolean(race.CarPlayer["nitro"]))
			{
				parameters.NitroUsed = true;
				mNitroEndTime = RaceState.RaceTime + race.nitroTime;
			}
			float maxSpeed = car.maxSpeed / 3.6f;
			// The race's power (with its fuel), raised by the chip's torque bonus (a percent) and a rev limit above the model's.
			float power = Convert.ToSingle(race.CarPlayer["enginePower"]) * (1f + 0.01f * car.momentBonus) * car.rpmMax / car.rpmMaxModel;
			acceleration = Throttle ? Acceleration(power, car.mass, parameters.mSpeed) * (Nitro ? race.nitroForceCoef : 1f) : -COAST_DECELERATION;
			parameters.mSpeed = Mathf.Clamp(parameters.mSpeed + acceleration * Time.deltaTime, 0f, maxSpeed);
			RaceState.mDistance += parameters.mSpeed * Time.deltaTime;
			if (parameters.Reached100kmhTime == 0f && parameters.mSpeed >= SPEED_100KMH)
			{
				parameters.Reached100kmhTime = RaceState.RaceTime;
			}

			// The engine turns with the speed, up to the rev limit.
			rpm = Mathf.RoundToInt(Mathf.Lerp(1000f, car.rpmMax, parameters.mSpeed / maxSpeed));
			CarEngineSoundController sound = GetComponentInChildren<CarEngineSoundController>();
			if (sound != null)
			{
				sound.RPM = rpm;
				sound.maxRPM = car.rpmMax;
				sound.throttle = Throttle ? 1f : 0f;
			}

			if (RaceState.RaceTime >= mNextLogTime)
			{
				mNextLogTime += LOG_INTERVAL;
				ExpandoObject sample = new ExpandoObject();
				sample["time"] = Mathf.RoundToInt(RaceState.RaceTime * 1000f);
				sample["distance"] = RaceState.mDistance;
				sample["speed"] = parameters.mSpeed;
				log.Add(sample);
			}
		}
	}
}
