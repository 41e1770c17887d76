/*
 * Defines the base for every minigame: a name plus virtual hooks for loading, animating, updating
 * and rendering, all of which do nothing unless a subclass overrides them. Only CurrentFrame must
 * be implemented. A static factory picks the concrete kind from the minigame name, and the
 * returned object holds no assets until load and loadAnimation are called on it.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Engine3D;

namespace BunnyEngine
{	
	/*
	 * Abstract class for a Minigame. Each minigame is referenced by its name.
	 * All the minigames are located into the folder "3DAssets/minigames".
	 * 
	 */
	
	public abstract class Minigame
	{
		/// <summary>
		/// Set by the subclasses' load methods; Name returns null until then.
		/// </summary>
		protected string		name_minigame;
		
		public string Name
		{
			get
            {
                return name_minigame;
            }
		}	
		
		
		public virtual void load(ContentManager c, string name)
		{
		}
		
		public virtual void loadAnimation(ContentManager c, string name)
		{
		}
		
		public virtual void playAnimation(bool is_loop, float blend_in, float blend_out)
		{		
		}
		
		public virtual void update(float elapsed, Matrix mtx)
         {            
         }
        
        public virtual void render(GraphicsDevice device, Bunny bunny, Matrix view, Matrix proj, Matrix world)
        {    
        }
        
        public virtual void removeAllCycles()
        {
        }
        
        public virtual void removeAllActions()
        {
        }
        
        /// <summary>
        /// The argument selects which kind of animation to report on, but a subclass may ignore it.
        /// </summary>
        public abstract int CurrentFrame(Mixer.TTypeAnim typeAnimation);
        
        public static Minigame getMinigame(string name)
        {
        	// Comparison is exact and case-sensitive, so "Duck" falls through to MinigameStandard.
        	if (name == "duck" || name == "piranha")
        	{
        		// Duck gets two parts and piranha three; this count indexes the part-name arrays
        		// in MinigameMulti, so it must not exceed their length.
        		int count = 2;
        		if (name == "piranha")
        			count = 3;
        		return new MinigameMulti(count);
        	}
        	else if (name == "clownbox")
        		return new MinigameAnimatedMesh();
        	else
        	return new MinigameStandard();
        }
	}
}
