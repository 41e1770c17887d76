/*
 * Keeps a short list of playing skeletal clips and turns it each frame into one bone pose and one
 * set of mesh matrices. init must run first, because update writes into the pose arrays that init
 * allocates. playAction and playCycle fade out older entries of the same type and sort actions
 * ahead of cycles. update advances every entry, each writing its frame into its Animation's
 * absolute arrays; it then drops finished entries and either copies the single remaining clip or
 * blends the first two by the first entry's weight.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Engine3D
{
    public class Mixer
    {
		/// <summary>
		/// An ACTION plays once and holds its last frame; a CYCLE wraps around.
		/// </summary>
		public enum TTypeAnim
		{     
			CYCLE = 0,
			ACTION          
		};

		public enum TStateAnim
		{     
			GOING_IN = 0,
			FULL_WEIGHT,
			GOING_OUT
		};

		public class TAnimInfo
		{ 
			public Animation anim;
			public TTypeAnim type;
			public TStateAnim state;
			public int frame;
			public float life;
			public float out_time;
			public float duration;
			public float blend_in;
			public float blend_out;
			public float weight;

			/// <summary>
			/// Advances life, derives the frame from it and sets weight. For example, nframes 31
			/// gives duration 31/30, so life 0.5 gives frame (int)(30 * 0.5 / 1.0333) = 14; with
			/// blend_in 0.3, life 0.15 gives weight 0.5.
			/// </summary>
			public void update(float elapsed)
			{
				life += elapsed;

				if (life > duration)
				{
					if (type == TTypeAnim.ACTION )
					{
						life = duration; //esto es para dejar congelada la ultima frame en las acciones
					}
					else
					{
						//clamp the life
						life -= duration;
					}
				}
				else
				{
					// Once the time left fits inside blend_out, the action starts fading itself
					// out. out_time is reset to the time left on each such call, then reduced by
					// elapsed further down.
					if (type == TTypeAnim.ACTION && life + blend_out >= duration)
					{
						state = TStateAnim.GOING_OUT;
						out_time = duration - life;
					}
				}

				// Scaling by nframes - 1 keeps the frame in range when life equals duration, as it
				// does for an action holding its last frame.
				frame = (int)((float)(anim.header.nframes - 1)*(life / duration));
				anim.updateFrame(frame);

				weight = 1.0f;
				if (state == TStateAnim.GOING_IN)
				{
					if (life > blend_in)
					{
						state = TStateAnim.FULL_WEIGHT;
					}
					else
					{
						weight = life / blend_in;
					}
				}
				else if (state == TStateAnim.GOING_OUT)
				{
					// Weight falls linearly from 1 to 0 as out_time runs down; Mixer.update
					// removes the entry once out_time reaches 0.
					out_time -= elapsed;
					weight = out_time / blend_out;
				}
			}
		  }

        

        public Matrix[] pose;
        public Matrix[] pose_meshes;
        /// <summary>
        /// When set, mesh slots beyond a clip's mesh count, other than slot 0, copy mesh 0 instead
        /// of getting identity.
        /// </summary>
        public bool HasHackMeshes { get; set; }

        /// <summary>
        /// Every action sits ahead of every cycle, and the oldest entry of each type comes first.
        /// Only the first two entries reach the pose.
        /// </summary>
        List<TAnimInfo> anims = new List<TAnimInfo>();

        public int CurrentFrame(TTypeAnim typeAnimation)
		{
			for(int i = 0; i < anims.Count; ++i)
			{
				if (anims[i].type == typeAnimation)
				{
					return anims[i].frame;
				}
			}
			return 0;
		 }

        public void init(int nbones, int nmeshes)
        {
            pose = new Matrix[nbones];
            pose_meshes = new Matrix[nmeshes];
            anims.Clear();
            this.HasHackMeshes = false;
        }

        /// <summary>
        /// Swaps each adjacent cycle-then-action pair and restarts after every swap (i = 0, then
        /// i++ makes it 1). All actions move to the front and order within each type is kept: [C1,
        /// A1, C2, A2] becomes [A1, A2, C1, C2].
        /// </summary>
        public void sort()
        {
            //the last to be added have priority

            for (int i = 1; i < anims.Count; i++)
            {
                if (anims[i - 1].type == TTypeAnim.CYCLE
                    && anims[i].type == TTypeAnim.ACTION)
                {
                    TAnimInfo aux = anims[i - 1];
                    anims[i - 1] = anims[i];
                    anims[i] = aux;
                    i = 0;
                }
            }
        }

        public void playAction(Animation anim, float blend_in, float blend_out)
        {
            // Old actions are dropped at once only while more than two entries remain; for
            // example, [A1, A2, C] loses A1 and the loop stops at two entries.
            for (int i = 0; anims.Count > 2 && i < anims.Count; i++)
            {
                if (anims[i].type == TTypeAnim.ACTION)
                {
                    anims.RemoveAt(i);
                    i--;
                }
            }

            //all the old actions to out
            for (int i = 0; i < anims.Count; i++)
            {
                if (anims[i].type == TTypeAnim.ACTION)
                {
                    anims[i].state = TStateAnim.GOING_OUT;
                    anims[i].out_time = anims[i].blend_out;
                }
            }

			const int keyframesPerSecond = 30;
			

            TAnimInfo ai = new TAnimInfo();
            ai.anim = anim;
            ai.blend_in = blend_in;
            ai.blend_out = blend_out;
            ai.type = TTypeAnim.ACTION;

            // At 30 keyframes per second, 60 frames give a duration of 2.0.
            ai.duration = (float)anim.header.nframes / keyframesPerSecond;

            anims.Add(ai);

            // Moves the new action ahead of the cycles, so anims[0] is an action: the new one
            // unless an older action is still fading out.
            sort();
        }

        public void playCycle(Animation anim, float blend_in, float blend_out)
        {
            //clean
            for (int i = 0; anims.Count > 2 && i < anims.Count; i++)
            {
				if (anims[i].type == TTypeAnim.CYCLE)
                {
                    anims.RemoveAt(i);
                    i--;
                }
            }        
            
            //the olds out
            for (int i = 0; i < anims.Count; i++)
            {
                if (anims[i].type == TTypeAnim.CYCLE)
                {
                    anims[i].state = TStateAnim.GOING_OUT;
                    anims[i].out_time = anims[i].blend_out;
                }
            }
                        

            const int keyframesPerSecond = 30;
            

            TAnimInfo ai = new TAnimInfo();
            ai.anim = anim;
            ai.blend_in = blend_in;
            ai.blend_out = blend_out;
            ai.type = TTypeAnim.CYCLE;

            ai.duration = (float)anim.header.nframes / keyframesPerSecond;

            anims.Add(ai);

            // With no action playing and one old cycle fading, the list is [old, new], and update
            // lerps from the new cycle toward the old one by the old cycle's falling weight.
            sort();
        }

        public void removeAllActions()
        {
            for (int i = 0; i < anims.Count; i++)
            {
                if (anims[i].type == TTypeAnim.ACTION)
                {
                    anims.RemoveAt(i); //we can remove directly for now
                    i--;
                }
            }
        }

		public void ClearOldCycle()
		{
			//remove the oldest cycle
			for (int i = 0; i < anims.Count; i++)
			{
				if (anims[i].type == TTypeAnim.CYCLE )
				{
					anims.RemoveAt(i);
					return;
					
				}
			}
			
		}


		
		public int CyclesCount()
		{
			int aux = 0;
			for (int i = 0; i < anims.Count; i++)
			{
				if (anims[i].type == TTypeAnim.CYCLE )
					aux++;
			}
			return aux;
		}

        public void removeAllCycles()
        {
            for (int i = 0; i < anims.Count; i++)
            {
                if (anims[i].type == TTypeAnim.CYCLE)
                {
                    anims.RemoveAt(i); //we can remove directly for now
                    i--;
                }
            }
        }

        /// <summary>
        /// sort puts actions first and removals keep order, so this is true exactly when the list
        /// holds any action.
        /// </summary>
        public bool hasAction()
        {
            return (anims.Count > 0 && anims[0].type == TTypeAnim.ACTION);
        }

        /// <summary>
        /// Lerps anim0 toward anim1 by weight, and at exactly 0 or 1 copies one clip outright. A
        /// mesh index is used only when both clips have it; otherwise HasHackMeshes falls back to
        /// mesh 0 for slots above 0, and identity is the last resort.
        /// </summary>
        void blend( ref Matrix[] pose, ref Matrix[] pose_meshes, TAnimInfo anim0, TAnimInfo anim1, float weight)
        {
             if (weight == 1.0f || weight == 0.0f)
            {
                TAnimInfo anim = anim0;
                if (weight == 1.0f)
                    anim = anim1;

                //copy anim... because there is one
                for (int i = 0; i < pose.Length; ++i)
                {
                    pose[i] = anim.anim.absolute_bones[i];
                }

                //and the same for the meshes
                for (int i = 0; i < pose_meshes.Length; ++i)
                {
                    if (i < anim1.anim.absolute_mesh_transform.Length && i < anim0.anim.absolute_mesh_transform.Length)
                    {
                        pose_meshes[i] = anim.anim.absolute_mesh_transform[i];
                    }
                    else if (this.HasHackMeshes && i > 0)
                    {
                        pose_meshes[i] = anim.anim.absolute_mesh_transform[0];
                    }
                    else
                    {
                        pose_meshes[i] = Matrix.Identity;
                    }
                }
            }
            else //blended
            {
                for (int i = 0; i < pose.Length; ++i)
                {
                    pose[i] = Matrix.Lerp(anim0.anim.absolute_bones[i], anim1.anim.absolute_bones[i], weight);
                }

                //and the same for the meshes
                for (int i = 0; i < pose_meshes.Length; ++i)
                {
					if (i < anim1.anim.absolute_mesh_transform.Length && i < anim0.anim.absolute_mesh_transform.Length)
                    {
                        pose_meshes[i] = Matrix.Lerp(anim0.anim.absolute_mesh_transform[i], anim1.anim.absolute_mesh_transform[i], weight);
                    }
                    else if (this.HasHackMeshes && i > 0)
                    {
						pose_meshes[i] = Matrix.Lerp(anim0.anim.absolute_mesh_transform[0], anim1.anim.absolute_mesh_transform[0], weight);
                    }
                    else
                    {
                        pose_meshes[i] = Matrix.Identity;
                    }
                }
            }
        }

        public void update(float elapsed)
        {
            for (int i = 0; i < anims.Count; i++)
            {
                anims[i].update(elapsed);
            }

            //delete the outs
            for (int i = 0; i < anims.Count; i++)
            {
                bool free = false;
                // An action clamped to its last frame has life exactly equal to duration, which
                // marks it done.
                if (anims[i].type == TTypeAnim.ACTION && anims[i].life == anims[i].duration)
                {
                    free = true;
                }
                else if (anims[i].state == TStateAnim.GOING_OUT && anims[i].out_time <= 0.0f)
                {
                    free = true;
                }

                if (free)
                {
                    //delete
                    anims.RemoveAt(i);
                    i--;
                }
            }

            // A lone clip is copied as is, with the same mesh fallbacks as blend; with no clips
            // the pose keeps its last values.
            if (anims.Count == 1)
            {
                for (int i = 0; i < anims[0].anim.absolute_bones.Length; ++i)
                {
                    pose[i] = anims[0].anim.absolute_bones[i];
                }

                //and the same for the meshes
                for (int i = 0; i < pose_meshes.Length; ++i)
                {					
					if (i < anims[0].anim.absolute_mesh_transform.Length)
                    {
                        pose_meshes[i] = anims[0].anim.absolute_mesh_transform[i];
                    }
                    else if (this.HasHackMeshes && i > 0)
                    {
						pose_meshes[i] = anims[0].anim.absolute_mesh_transform[0];
                    }
                    else
                    {
                        pose_meshes[i] = Matrix.Identity;
                    }
                }
            }
            else if (anims.Count >= 2)
            {
                // anims[1] is the base and anims[0] is laid over it by its own weight: an action
                // fading in or out over a cycle, or an old cycle fading out over a new one.
                blend(ref pose, ref pose_meshes, anims[1], anims[0], anims[0].weight);
            }
        }
    }
}
