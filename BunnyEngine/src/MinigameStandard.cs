/*
 * Drives a skeleton-animated minigame. load reads the skin, skeleton and texture from the minigame
 * folder, sizes the bone matrix array and initializes the mixer with the bone and submesh counts.
 * loadAnimation keeps one animation, which playAnimation hands to the mixer as a looping cycle or
 * a one-shot action with blend times. Each update advances the mixer and turns its pose into
 * skinning matrices. render draws skinned submeshes with those matrices and unskinned ones with
 * the mixer's per-mesh pose. load must run before any other call.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Engine3D;

namespace BunnyEngine
{	
	/*
	 * Class for a Standard Minigame. Each minigame is referenced by its name.
	 * All the minigames are located into the folder "3DAssets/minigames".
	 * For a minigame named "duck" there must be three files into this folder:
	 * 
	 * - the virtual structure of the minigame (skeleton) named "duck_skel.xnb"
	 * - the skin to deform the minigame (the triangle mesh)  named "duck_skin.xnb"
	 * - the texture applied on the minigame named "duck_texture.xnb"
	 * 
	 * 
	 */
	
	public class MinigameStandard : Minigame
	{		
		SkinMesh            		skin_minigame;
       	Texture2D           		texture_minigame;
       	Skeleton            		skeleton_minigame;
       	Animation           		curr_anim_minigame;
       	/// <summary>
       	/// Public because MinigameMulti clears its cycles and actions directly.
       	/// </summary>
       	public Mixer     				mixer_minigame = new Mixer();
       	/// <summary>
       	/// One skinning matrix per skeleton bone; all identity after load until the first update.
       	/// </summary>
       	Matrix[]            		bones_minigame;
       	
       	public override int CurrentFrame(Mixer.TTypeAnim typeAnimation)
       	{
       		return mixer_minigame.CurrentFrame(typeAnimation);
       	}
       	
		/// <summary>
		/// The folder comes from aname_minigame and the file prefix from name, so a part can read
		/// "duck_face" files from the "duck" folder.
		/// </summary>
		public void load(ContentManager c, string aname_minigame, string name)
		{			
			name = name.ToLower();
			name_minigame = aname_minigame.ToLower();
			skin_minigame = c.Load<SkinMesh>("3DAssets/minigames/" + name_minigame + "/"+ name + "_skin");
			skeleton_minigame = c.Load<Skeleton>("3DAssets/minigames/" + name_minigame + "/"+ name + "_skel");
			
			// The bone count in the skeleton header fixes both the array size and the mixer's bone
			// count.
			bones_minigame = new Matrix[skeleton_minigame.header.nbones];
			mixer_minigame.init(bones_minigame.Length, skin_minigame.sub_meshes.Length);
			
			texture_minigame = c.Load<Texture2D>("3DAssets/minigames/" + name_minigame + "/"+ name + "_texture");
			
			// Per submesh affectation
			for (int i=0; i< skin_minigame.sub_meshes.Length; i++)
			{
				// Every submesh gets the one texture, replacing whatever it had.
				skin_minigame.sub_meshes[i].texture = texture_minigame;
			}
			
			// Only a part whose lowercased name is wcbrush sets this mixer flag.
			if (name=="wcbrush")
               	mixer_minigame.HasHackMeshes = true;           	

			// Skin Initialization
			for (int i=0; i < bones_minigame.Length; i++)
                bones_minigame[i] = Matrix.Identity;
			
		}
		
		public override void load(ContentManager c, string name)
		{
			// Folder and file prefix are the same name, e.g. "duck" loads duck/duck_skin,
			// duck/duck_skel and duck/duck_texture.
			load(c,name,name);
		}
		
		public override void loadAnimation(ContentManager c, string name)
		{			
			// E.g. minigame "duck" with "walk" loads "3DAssets/minigames/duck/duck_walk"; this
			// only stores it, and playAnimation must be called to hand it to the mixer.
			curr_anim_minigame = c.Load<Animation>("3DAssets/minigames/" + name_minigame + "/" + name_minigame + "_" + name);
			
		}
		
		public override void playAnimation(bool is_loop, float blend_in, float blend_out)
		{
			
			// A looping request becomes a mixer cycle, a one-shot request a mixer action; the
			// blend times are passed through unchanged.
			if (is_loop)
            {
            	mixer_minigame.playCycle(curr_anim_minigame, blend_in, blend_out);
            }                	
                
         	else
         	{
         		mixer_minigame.playAction(curr_anim_minigame, blend_in, blend_out);
         	}
         	   	
         		
			
		}
		
		public override void removeAllCycles()
		{
			mixer_minigame.removeAllCycles();
		}
		
		public override void removeAllActions()
		{
			mixer_minigame.removeAllActions();
		}
		
		public override void update(float elapsed, Matrix mtx)
         {            
         	// The mixer must update first so that pose holds this frame's bone matrices.
         	mixer_minigame.update(elapsed);
         	for (int i = 0; i < bones_minigame.Length; i++)
			{
				Matrix local_mtx = mixer_minigame.pose[i] * mtx;
				Matrix inv_mtx = Matrix.Invert(skeleton_minigame.bones[i].mtx_transform);
				Matrix final_mtx = local_mtx * inv_mtx;
                // With row vectors, each bone's matrix is bind_transform, then the mixer pose,
                // then the root mtx, then the inverse of the skeleton bone's mtx_transform.
                bones_minigame[i] = skeleton_minigame.bind_transform[i] * final_mtx;
				
			}
         }        
        
        private void renderSkinMesh(GraphicsDevice device, Bunny bunny, Matrix world, Matrix view, Matrix proj, SkinMesh skin, Matrix[] bones,  Mixer mixer)
        {
        	// Yaw and orientation apply only to unskinned submeshes; skinned ones get world alone,
        	// with any root placement coming from the mtx given to update.
        	Matrix orientation_yaw = Matrix.CreateRotationY(bunny.Yaw) * bunny.orientation_mtx;

			for (int i = 0; i < skin.sub_meshes.Length; i++)
			{
				SkinMesh.SkinSubMesh sub = skin.sub_meshes[i];
				if (sub.header.has_skinning==0)
				{
					// The submesh is not skinned
					// We add the local animation
					
					Matrix save_world = sub.local_world;
					// The mixer's per-mesh pose temporarily replaces the submesh's own
					// local_world, which is restored after the draw; index i also indexes
					// pose_meshes.
					sub.local_world = mixer.pose_meshes[i];
					bunny.effect.World = world * orientation_yaw;
					bunny.effect.View = view;
					bunny.effect.Projection = proj;
					sub.render(device, bunny.effect);
					sub.local_world = save_world;
				}
				else
				{
					// The submesh is skinned

					bunny.skin_effect.SetBoneTransforms(bones);
					bunny.skin_effect.World = world;
					bunny.skin_effect.View = view;
					bunny.skin_effect.Projection = proj;
					
					sub.render(device, bunny.skin_effect);
				}
			}
        }
        
        public override void render(GraphicsDevice device, Bunny bunny, Matrix view, Matrix proj, Matrix world)
        {        
        	// Backup the blend state
			BlendState backup = device.BlendState;
			// Alpha blending is used only for this draw; the caller's blend state is put back
			// afterwards.
			device.BlendState = BlendState.AlphaBlend;
			
        	renderSkinMesh(device, bunny, world, view, proj, skin_minigame, bones_minigame, mixer_minigame);        	
         	
         	// Restore the blend state
         	device.BlendState = backup;
        }

		
	}
}
