/*
 * Combines several MinigameStandard parts into one minigame; each part is a separate skinned mesh
 * with its own mixer. Part names come from fixed arrays chosen by the minigame name: piranha uses
 * its three names, and any other name uses the duck pair. Each call is forwarded to every part in
 * array order, and asset names are built by joining the minigame or part name with the given name.
 * The count passed to the constructor must not exceed the chosen array's length.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Engine3D;

namespace BunnyEngine
{	
	/*
	 * Class for a Multiple Minigame with Standard Minigame items. 
	 * Each minigame is referenced by its name (ex. duck_face)
	 * All the minigames are located into the folder "3DAssets/minigames".
	 */
	
	public class MinigameMulti : Minigame
	{		
		/// <summary>
		/// Sized in the constructor but filled only by load, so every entry is null before that.
		/// </summary>
		public MinigameStandard[] minigames;
		
		/// <summary>
		/// Index i names part i; e.g. duck part 0 is "face".
		/// </summary>
		private string[] hardcode_names_duck = { "face" , "hand"};
		private string[] hardcode_names_piranha = { "piranha" , "water" , "bowl"};
		
		public MinigameMulti(int count)
       	{
			minigames = new MinigameStandard[count];
       	}		
		
		public override int CurrentFrame(Mixer.TTypeAnim typeAnimation)
       	{
			// Part 0's frame is reported for the whole set.
			return minigames[0].CurrentFrame(typeAnimation);
		}
		
		private string[] getHardcodeNames()
		{
			// Any name other than piranha, including unknown ones, gets the duck names.
			if (name_minigame=="piranha")
				return hardcode_names_piranha;
			else
				return hardcode_names_duck;
		}
				
		public override void load(ContentManager c, string name)
		{			
			// Must be set before getHardcodeNames, which reads it.
			name_minigame = name.ToLower();
			string[] hardcode_names = getHardcodeNames();
			
			for (int i = 0; i < minigames.Length; i++)
			{
				minigames[i] = new MinigameStandard();
				// For "duck", part 0 uses the "duck" folder and files prefixed "duck_face";
				// MinigameStandard.load lowercases both.
				minigames[i].load(c, name, name + "_" + hardcode_names[i]);
			}
		}
		
		public override void loadAnimation(ContentManager c, string name)
		{	
			string[] hardcode_names = getHardcodeNames();
			for (int i = 0; i < minigames.Length; i++)
			{
				// For duck and "idle", part 1 receives "hand_idle", and the part adds its own
				// minigame name in front, giving "3DAssets/minigames/duck/duck_hand_idle".
				minigames[i].loadAnimation(c, hardcode_names[i] + "_" + name);
			}
		}
		
		public override void playAnimation(bool is_loop, float blend_in, float blend_out)
		{
			for (int i = 0; i < minigames.Length; i++)
			{
				// Every part starts its current animation with the same loop flag and blend times.
				minigames[i].playAnimation(is_loop, blend_in, blend_out);
			}
			
		}
		
		public override void update(float elapsed, Matrix mtx)
         {            
         	for (int i = 0; i < minigames.Length; i++)
			{
				// All parts get the same elapsed time and root matrix.
				minigames[i].update(elapsed, mtx);
			}
         }        
        
        
        public override void render(GraphicsDevice device, Bunny bunny, Matrix view, Matrix proj, Matrix world)
        {        
        	// Backup the cull mode
			RasterizerState backup = device.RasterizerState;
        	
        	if (name_minigame=="piranha")
        	{
	        	// Only piranha changes the cull mode; other names draw with whatever cull state
	        	// the device already has.
	        	device.RasterizerState = RasterizerState.CullCounterClockwise;
        	}
        	
			for (int i = 0; i < minigames.Length; i++)
			{
				// Each part sets and restores its own alpha blending inside its render.
				minigames[i].render(device, bunny, view, proj, world);
			}
         	
         	// Restore the cull mode
         	if (name_minigame=="piranha")
         		device.RasterizerState = backup;
        }

        /// <summary>
        /// Bypasses the parts' overrides and goes straight to each part's mixer.
        /// </summary>
        public override void removeAllCycles()
		{
			for (int i = 0; i < minigames.Length; i++)
			{
				minigames[i].mixer_minigame.removeAllCycles();
			}
		}
		
		public override void removeAllActions()
		{
			for (int i = 0; i < minigames.Length; i++)
			{
				minigames[i].mixer_minigame.removeAllActions();
			}
		}
	}
}
