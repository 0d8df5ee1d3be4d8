/*
 * Runs a particle simulation of firework bursts. Each Render moves every flake, drops expired
 * ones, possibly spawns new bursts near the buffer's middle, then clears the buffer and plots each
 * remaining flake in its own fading color. Flakes persist in flakeList across frames; firstTime
 * gates the single burst of all_at_beginning mode, and ResetState clears both list and flag on a
 * new effect, or on every call in that mode.
 */
namespace ZenriVel.PixelEditor.Effects
{
	using System;
	using System.Collections.Generic;

	using DotNetShared;

	internal sealed class EffectFireworks : JalneVia
	{
		private IntRange m_Explosion_Rate = new IntRange(1, 95, "Slow", "Rapid");
		public IntRange e_Explosion_Rate
		{
			get { return this.m_Explosion_Rate; }
		}

		public FireworksRateChange e_Rate_Change {
			get; set;
		}

		private IntRange m_Particles_in_Explosion = new IntRange(1, 100, "Few", "Many");
		public IntRange e_Particles_in_Explosion
		{
			get { return this.m_Particles_in_Explosion; }
		}

		private IntRange m_Particle_Velocity = new IntRange(1, 10, "Slow", "Fast");
		public IntRange e_Particle_Velocity
		{
			get { return this.m_Particle_Velocity; }
		}

		private IntRange m_Particle_Fade = new IntRange(1, 100, "Quick", "Slow");
		public IntRange e_Particle_Fade
		{
			get { return this.m_Particle_Fade; }
		}

		public FireworksPattern e_Explosion_Pattern
		{
			get; set;
		}

		public override string Parms2String()
		{
			return e_Explosion_Rate.ToString()
				+ EffectBaseClass.parmsep + e_Particles_in_Explosion.ToString()
				+ EffectBaseClass.parmsep + e_Particle_Velocity.ToString()
				+ EffectBaseClass.parmsep + e_Particle_Fade.ToString()
				+ EffectBaseClass.parmsep + e_Explosion_Pattern.ToString()
				+ EffectBaseClass.parmsep + e_Rate_Change.ToString();
		}

		public override void String2Parms(string parmString)
		{
			this.ResetParms();
			string[] parms = parmString.Split(EffectBaseClass.parmsepch);

			if (parms.Length > 0)
			{
				e_Explosion_Rate.FromString(parms[0]);
			}
			if (parms.Length > 1)
			{
				e_Particles_in_Explosion.FromString(parms[1]);
			}
			if (parms.Length > 2)
			{
				e_Particle_Velocity.FromString(parms[2]);
			}
			if (parms.Length > 3)
			{
				e_Particle_Fade.FromString(parms[3]);
			}

			FireworksPattern fwp;
			if (parms.Length > 4 && Enum.TryParse<FireworksPattern>(parms[4], out fwp))
			{
				this.e_Explosion_Pattern = fwp;
			}

			FireworksRateChange frc;
			if (parms.Length > 5 && Enum.TryParse<FireworksRateChange>(parms[5], out frc))
			{
				this.e_Rate_Change = frc;
			}
		}

		public override void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)
		{
			switch (programNameVersion)
			{
				case ImportXlights3:
					string val;

					if (dicParms.TryGetValue("SLIDER_Fireworks_Number_Explosions", out val))
					{
						// Imported values are quartered with a floor of 1: 40 becomes 10 and 2
						// becomes 1.
						e_Explosion_Rate.SetLockedValue(Math.Max(1, Convert.ToInt32(val) / 4));
					}
					if (dicParms.TryGetValue("SLIDER_Fireworks_Count", out val))
					{
						e_Particles_in_Explosion.SetLockedValue(val);
					}
					if (dicParms.TryGetValue("SLIDER_Fireworks_Velocity", out val))
					{
						e_Particle_Velocity.SetLockedValue(val);
					}
					if (dicParms.TryGetValue("SLIDER_Fireworks_Fade", out val))
					{
						e_Particle_Fade.SetLockedValue(val);
					}
					break;
			}
		}

		public override void ResetParms()
		{
			e_Explosion_Rate.SetLockedValue(10);
			e_Particles_in_Explosion.SetLockedValue(50);
			e_Particle_Velocity.SetLockedValue(2);
			e_Particle_Fade.SetLockedValue(30);
			e_Explosion_Pattern = FireworksPattern.normal;
			e_Rate_Change = FireworksRateChange.continuous;
		}

		public override void ResetState(bool newEffect)
		{
			if (newEffect || e_Rate_Change == FireworksRateChange.all_at_beginning)
			{
				this.flakeList.Clear();
				this.firstTime = true;
			}
		}

		public override void Render()
		{
			// first compute the locatin of all the exiting flake particles.
			foreach (FireworkFlake flake in this.flakeList)
			{
				// Moving before pruning lets a flake that crosses zero or fades out this frame be
				// removed before drawing.
				flake.UpdatePosition();
			}

			// delete the flakes that are too old.
			this.flakeList.RemoveAll(item => item.HasExpired());

			int HEIGHT = this.buffer.height;
			int WIDTH = this.buffer.width;
			int COLORSETSIZE = this.buffer.ColorCount;

			int numExplosion = e_Explosion_Rate.GetValue(this.buffer.TimeRatio);

			// then add a new flake if needed.
			int newFlakes = 0;
			switch (e_Rate_Change)
			{
				case FireworksRateChange.all_at_beginning:
					if (this.firstTime)
					{
						// Burst count scales with area: 32 x 32 at rate 10 gives 10240 / 1024 =
						// 10. If it rounds to 0, as 10 x 10 at rate 10 does, firstTime stays set
						// and nothing spawns.
						newFlakes = WIDTH * HEIGHT * numExplosion / 1024;
					}
					break;

				default:
					// Otherwise the rate is a per-frame percentage chance of one burst; a rate of
					// 1 never spawns because of the greater-than-1 test.
					if (numExplosion > 1 && EffectBaseClass.random.Next(100) < numExplosion)
					{
						newFlakes = 1;
					}
					break;
			}

			if (newFlakes > 0)
			{
				int x, y;
				// Dimensions under 4 use the midpoint; larger ones pick from the middle half, e.g.
				// width 40 gives 10 to 29.
				if (WIDTH < 4)
				{
					x = WIDTH / 2;
				}
				else
				{
					x = EffectBaseClass.random.Next(WIDTH / 2) + (WIDTH / 4);
				}
				if (HEIGHT < 4)
				{
					y = HEIGHT / 2;
				}
				else
				{
					y = EffectBaseClass.random.Next(HEIGHT / 2) + (HEIGHT / 4);
				}

				HSVValue hsv = this.buffer.GetHSV(EffectBaseClass.random.Next(COLORSETSIZE));
				int maxSpeed = e_Particle_Velocity.GetValue(buffer.TimeRatio);
				int fadeRate = e_Particle_Fade.GetValue(buffer.TimeRatio);

				// A zero coordinate arises only when that dimension is under 2; the burst then
				// becomes six flakes at one, two and three thirds of maxSpeed in each direction,
				// which the constructor sends along a single axis.
				if (x == 0 || y == 0)
				{
					// make a line through the middle.
					for (int which = 1; which <= 3; ++which)
					{
						int newVelocity = maxSpeed * which / 3;
						this.flakeList.Add(new FireworkFlake(x, y, -newVelocity, hsv, fadeRate, this.e_Explosion_Pattern));
						this.flakeList.Add(new FireworkFlake(x, y, newVelocity, hsv, fadeRate, this.e_Explosion_Pattern));
					}
				}
				else
				{
					// how many flakes per explosion?
					int explFlakes = Math.Max(2, (WIDTH * HEIGHT * this.e_Particles_in_Explosion.GetValue(buffer.TimeRatio) / 2000));

					// then add all the ones we need to explode.
					for (int newFlakeIndex = 0; newFlakeIndex < newFlakes; ++newFlakeIndex)
					{
						// Flakes per burst scale with area and the particle setting, with a floor
						// of 2: 32 x 32 at 50 gives 51200 / 2000 = 25.
						for (int bomb = 0; bomb < explFlakes; ++bomb)
						{
							this.flakeList.Add(new FireworkFlake(x, y, maxSpeed, hsv, fadeRate, this.e_Explosion_Pattern));
						}

						// broadcast a new one each time
						if (WIDTH < 4)
						{
							x = WIDTH / 2;
						}
						else
						{
							x = EffectBaseClass.random.Next(WIDTH / 2) + (WIDTH / 4);
						}
						if (HEIGHT < 4)
						{
							y = HEIGHT / 2;
						}
						else
						{
							y = EffectBaseClass.random.Next(HEIGHT / 2) + (HEIGHT / 4);
						}
						hsv = this.buffer.GetHSV(EffectBaseClass.random.Next(COLORSETSIZE));
					}
				}
				this.firstTime = false;
			}

			// now that we have our list, make sure the pixel buffer is all clear.
			this.buffer.Clear();

			// draw all the flakes.
			foreach (FireworkFlake flake in this.flakeList)
			{
				this.buffer.CheckThenSetHSV(flake.GetX(), flake.GetY(), flake.hsv);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.flakeList.Clear();
			}
			base.Dispose(disposing);
		}

		private List<FireworkFlake> flakeList = new List<FireworkFlake>();
		private bool firstTime = true;

		/// <summary>
		/// Holds a particle's position and velocity as doubles, rounding to pixels only when read;
		/// cycles counts simulated time and hsv carries its fading color.
		/// </summary>
		private class FireworkFlake
		{
			private double x, y, dx, dy;
			private double fadeRate;
			private bool applyGravity;

			public int cycles;
			public HSVValue hsv;

			public FireworkFlake(int xStart, int yStart, double velocity, HSVValue hsvColor, int fadeSetting, FireworksPattern pattern)
			{
				this.x = xStart;
				this.y = yStart;

				// one particular direction?
				if (yStart == 0)
				{
					this.dx = velocity;
					this.dy = 0;
					this.applyGravity = false;
				}
				else if (xStart == 0)
				{
					this.dx = 0;
					this.dy = velocity;
					this.applyGravity = false;
				}
				else
				{
					// give it our start speed in a random direction.
					double angle;
					switch (pattern)
					{
						case FireworksPattern.cross:
							// Cross bursts use only the angles 0, π/2, π and 3π/2, so flakes fly
							// along the axes.
							angle = (Math.PI * EffectBaseClass.random.Next(4)) / 2.0;
							break;

						default:
							angle = 2.0 * Math.PI * EffectBaseClass.random.NextDouble();
							break;
					}
					// A random fraction of the speed spreads flakes through a disk instead of a
					// single ring.
					double magnitude = velocity * EffectBaseClass.random.NextDouble();
					this.dx = magnitude * Math.Cos(angle);  // pixel units per 1/20 second frame.
					this.dy = magnitude * Math.Sin(angle);

					this.applyGravity = true;
				}

				this.cycles = 0;
				this.hsv = hsvColor;
				this.hsv.value = 1;
				// Brightness starts at 1 and drops by 1/fadeSetting per update; at setting 30 it
				// goes negative after about 31 updates and HasExpired then removes the flake.
				this.fadeRate = 1.0 / fadeSetting;   // delete a pixel when it has faded to black.
			}

			public void UpdatePosition()
			{
				// change to X and Y
				this.x += this.dx;
				this.y += this.dy;

				// the y axis is affected by gravity.
				if (this.applyGravity)
					this.y -= ((double)this.cycles * this.cycles) / 10000000.0;

				// Twenty cycles per update with expiry at 10000 caps a flake's life at 500
				// updates.
				this.cycles += 20;
				this.hsv.value -= fadeRate;   // fade out fairly slowly.
			}

			public bool HasExpired()
			{
				return ((this.cycles >= 10000) || (this.y < 0) || (this.x < 0) || (this.hsv.value < 0));
			}

			public int GetX()
			{
				// Convert.ToInt32 rounds to the nearest integer, with ties going to the even one.
				return Convert.ToInt32(this.x);
			}

			public int GetY()
			{
				return Convert.ToInt32(this.y);
			}
		}
	}
}
