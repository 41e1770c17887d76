/*
 * Plays a minigame stored as a mesh animated frame by frame, with one mesh file for each animation
 * instead of a skeleton. load only records the lowercased name. loadAnimation then loads the mesh
 * for one animation, replacing any earlier one, and for clownbox assigns textures to submeshes by
 * name. playAnimation starts the mesh, update steps it, and render draws it with culling off and
 * alpha blending, using the bunny's effect and orientation. The mesh is null until loadAnimation
 * has run.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Engine3D;

namespace BunnyEngine
{	
	/*
	 * Class for a AnimatedMesh Minigame. Each minigame is referenced by its name.
	 * All the minigames are located into the folder "3DAssets/minigames".
	 * For a minigame named "clownbox" each animation is an animated mesh
	 * named "clownbox_<animation>.xnb" in this folder.
	 * 
	 * 
	 */
	
	public class MinigameAnimatedMesh : Minigame
	{		
		/// <summary>
		/// Replaced on every loadAnimation call; CurrentFrame, playAnimation, update and render all
		/// dereference it.
		/// </summary>
		AnimMesh mesh;		
	
		public override int CurrentFrame(Mixer.TTypeAnim typeAnimation)
       	{
			// The animation type is ignored; the first submesh's frame stands for the whole mesh.
			return mesh.sub_meshes[0].curr_frame;
		}
        
        public override void load(ContentManager c, string name)
		{			
			// Lowercased so the asset paths and the clownbox check match whatever casing the
			// caller used.
			name_minigame = name.ToLower();			
		}
		
		public override void loadAnimation(ContentManager c, string name)
		{			
			// E.g. minigame "clownbox" with animation "open" loads
			// "3DAssets/minigames/clownbox/clownbox_open".
			mesh = c.Load<AnimMesh>("3DAssets/minigames/" + name_minigame + "/" + name_minigame + "_" + name);
			
			// Hack for Clownbox
			if (name_minigame == "clownbox")
			{
				// Textures are assigned by submesh name each time an animation is loaded, so they
				// apply to whichever mesh was just loaded.
				AnimMesh.SubMesh sub;
				sub = mesh.getSubmeshByName("accordeon");
				sub.texture = c.Load<Texture2D>("3DAssets/minigames/" + name_minigame + "/" + name_minigame + "_Accordion_texture");
				
				sub = mesh.getSubmeshByName("boite");
				sub.texture = c.Load<Texture2D>("3DAssets/minigames/" + name_minigame + "/" + name_minigame + "_Box_texture");
				
				sub = mesh.getSubmeshByName("Plane01");
				sub.texture = c.Load<Texture2D>("3DAssets/minigames/" + name_minigame + "/" + name_minigame + "_BoxCover_texture");
				
				sub = mesh.getSubmeshByName("faux_fond");
				sub.texture = c.Load<Texture2D>("3DAssets/minigames/" + name_minigame + "/" + name_minigame + "_BoxCover_texture");
				
				sub = mesh.getSubmeshByName("Cone01");
				sub.texture = c.Load<Texture2D>("3DAssets/minigames/" + name_minigame + "/" + name_minigame + "_CrazyHat_texture");
				
				sub = mesh.getSubmeshByName("body_low02");
				// The bunny's body and both eyes reuse the costume texture from the costumes
				// folder, not a minigame texture.
				sub.texture = c.Load<Texture2D>("3DAssets/costumes/textures/BunnyNaked");
				
				sub = mesh.getSubmeshByName("B_R_eye01");
				sub.texture = c.Load<Texture2D>("3DAssets/costumes/textures/BunnyNaked");
				
				sub = mesh.getSubmeshByName("B_L_eye01");
				sub.texture = c.Load<Texture2D>("3DAssets/costumes/textures/BunnyNaked");
				
				sub = mesh.getSubmeshByName("boite01");
				sub.texture = c.Load<Texture2D>("3DAssets/minigames/" + name_minigame + "/" + name_minigame + "_Box_texture");
			}
			
		}
		
		public override void playAnimation(bool is_loop, float blend_in, float blend_out)
		{			
			mesh.play(is_loop);
			
		}
		
		public override void update(float elapsed, Matrix mtx)
         {            
         	// Advances exactly one frame per call; elapsed and mtx are not used, so playback speed
         	// follows how often update is called.
         	mesh.nextFrame();
         }        
        
        
        public override void render(GraphicsDevice device, Bunny bunny, Matrix view, Matrix proj, Matrix world)
        {        
        	// Backup the cull mode
			RasterizerState backup = device.RasterizerState;
        	// With culling off, both faces of every triangle are drawn.
        	device.RasterizerState = RasterizerState.CullNone;
        
        	// Backup the blend state
			BlendState backup_blend = device.BlendState;
			device.BlendState = BlendState.AlphaBlend;
			
			
			// With XNA row vectors, vertices take world first, then the yaw rotation, then the
			// bunny's orientation matrix.
			Matrix orientation_yaw = Matrix.CreateRotationY(bunny.Yaw) * bunny.orientation_mtx;

			
			bunny.effect.World = world * orientation_yaw;
			// The mesh gets the same world matrix as the effect.
			mesh.setWorld(world * orientation_yaw);
			bunny.effect.View = view;
			bunny.effect.Projection = proj;
			mesh.render(device, bunny.effect);
					
         	
         	// Restore the blend state and the cull mode
         	device.BlendState = backup_blend;
         	// The states are restored so later draws see the states the caller had set.
         	device.RasterizerState = backup;
        }		
		
	}
}
