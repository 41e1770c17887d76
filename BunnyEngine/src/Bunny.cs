/*
 * Animates and draws a skinned character. load reads the mesh, skeleton and textures.
 * playAnimation queues a clip on a Mixer as a one-shot action or a looping cycle. update advances
 * the Mixer and rebuilds the per-bone skinning matrices. render draws the body, an optional
 * costume, an optional minigame and a blended shadow quad from those matrices. Every draw and
 * touch test builds a placement matrix from Yaw, Pitch, Position and one of four surface
 * orientation matrices. load must run first, and playAnimation ends with update(0) so the bones
 * match the new clip at once.
 */
#region DLL_Imports
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using static BunnyIntermediateRuntime.Animation;
using Engine3D;
#endregion

namespace BunnyEngine
{
    public class Bunny
    {
        /// <summary>
        /// The Mixer holds the pose arrays that update, rendering and the touch tests read: pose
        /// has one entry per bone and pose_meshes one per sub-mesh. load sizes it.
        /// </summary>
        Mixer mixer = new Mixer();

        /// <summary>
        /// playAnimation sets this on every call. It is true only while the most recently started
        /// clip is the dance clip named there.
        /// </summary>
        public bool dancing = false;

        SkinMesh skin;
        Texture2D texture;
        Skeleton skeleton;
        Animation curr_anim;

        Vector3 prev_mouse_pos;
        /// <summary>
        /// While this is true, the next updateTouchPose call only records the pointer.
        /// beginTouchPose sets it again, so a new drag does not jump by the distance from the end
        /// of the previous one.
        /// </summary>
        bool first_touch_pose = true;

        SkinMesh costume;
        Texture2D texture_costume;

        /// <summary>
        /// Null until loadMinigame runs, and null again after unloadMinigame; the methods that use
        /// it check _has_minigame or test for null first.
        /// </summary>
        Minigame minigame;

        bool _has_minigame = false;
        /// <summary>
        /// The getter also reads true in eyes-only mode. The class's own branches test
        /// _has_minigame instead, so eyes-only mode never routes animation through a minigame.
        /// </summary>
        public bool has_minigame
        {
            get { return (_has_minigame || RenderOnlyEyes); }
            set { _has_minigame = value; }
        }

        /// <summary>
        /// playAnimation moves the current name into previousAnimation before storing the new one.
        /// update clears the current name while no animation has been played.
        /// </summary>
        private String currentAnimation = String.Empty;
        private String previousAnimation = String.Empty;

        BasicEffect basic_effect;
        public BasicEffect effect;
        public SkinnedEffect skin_effect;

        /// <summary>
        /// Holds the four corners of the shadow quad; load fills them and renderShadow draws them
        /// as a two-triangle strip.
        /// </summary>
        private VertexPositionTexture[] vertexList = new VertexPositionTexture[4];
        private Texture2D shadow_texture;
        private Color shadow_color = Color.Black;
        /// <summary>
        /// Half the side of the shadow quad: with 60 the quad spans 120 by 120 units in the XZ
        /// plane at Y = 0.
        /// </summary>
        private float shadow_size = 60f;

        BoundingSphere sphereMesh = new BoundingSphere();

        Vector3 bunny_position = Vector3.Zero;
        /// <summary>
        /// Holds the final skinning matrices for SkinnedEffect, one per skeleton bone.
        /// bones_costume starts as a copy of bones and is rebased onto the costume's own bone data
        /// wherever the costume has that bone.
        /// </summary>
        Matrix[] bones, bones_costume;
        /// <summary>
        /// These are indices into both skin.sub_meshes and mixer.pose_meshes. When RenderOnlyEyes
        /// is set, only these two non-skinned sub-meshes are drawn, and touchEyes tests their
        /// positions.
        /// </summary>
        int mesh_eye_right_id = 5;
        int mesh_eye_left_id = 4;

        BunnyOrientation orientation = BunnyOrientation.FLOOR;
        /// <summary>
        /// Target of a pending reorientation. update copies it into orientation once the running
        /// action finishes, so the two differ only while a switch is queued.
        /// </summary>
        BunnyOrientation next_orientation = BunnyOrientation.FLOOR;

        public float Yaw { get; set; }
        public float Pitch { get; set; }
        public float Zoom { get; set; }
        public Vector3 Position
        {
            get { return bunny_position; }
            set { bunny_position = value; }
        }

        public bool EarLeftTouch { get; set; }
        public bool EarRightTouch { get; set; }

        public bool RenderOnlyEyes { get; set; }
        public bool RenderShadow { get; set; }
        /// <summary>
        /// Takes the frame from the minigame when one is loaded, otherwise from the bunny's own
        /// Mixer.
        /// </summary>
        public int CurrentFrame(Mixer.TTypeAnim typeAnimation)
        {
            if (_has_minigame) return minigame.CurrentFrame(typeAnimation);
            return mixer.CurrentFrame(typeAnimation);
        }
        bool has_animation = false;

        /// <summary>
        /// content loads the meshes, skeleton and animations and comes from the caller. load
        /// creates textureContent, and putCostume unloads it on every call, so only costume and
        /// body-variant textures go through it.
        /// </summary>
        ContentManager content, textureContent;

        /// <summary>
        /// world is the scene transform passed to every draw and to the Project/Unproject calls.
        /// update rebuilds shadow_bone_mtx as the root bone's skinning matrix without the placement
        /// matrix.
        /// </summary>
        public Matrix world, shadow_bone_mtx = Matrix.Identity;
        Viewport viewport;

        BunnyOrientation lastOrientation;
        public BunnyOrientation LastOrientation
        {
            get { return lastOrientation; }
        }

        public BunnyOrientation Orientation
        {
            get { return orientation; }

            // Assigning here sets both orientation and next_orientation, so it drops any
            // reorientation that playAnimation queued. NONE keeps the previous orientation_mtx and
            // is not recorded in lastOrientation.
            set
            {
                orientation = value;
                next_orientation = orientation;

                if (orientation == BunnyOrientation.FLOOR)
                    orientation_mtx = orientation_floor;
                else if (orientation == BunnyOrientation.LEFT)
                    orientation_mtx = orientation_left;
                else if (orientation == BunnyOrientation.RIGHT)
                    orientation_mtx = orientation_right;
                else if (orientation == BunnyOrientation.ROOF)
                    orientation_mtx = orientation_roof;

                if (orientation != BunnyOrientation.NONE)
                    lastOrientation = orientation;
            }
        }


        public int bone_ear_left, bone_ear_right, bone_center_bunny;
        public int bone_foot_left, bone_foot_right;

        public Vector3 ear_left_pos, ear_right_pos;

        /// <summary>
        /// Applied last in the placement product, after yaw, pitch and translation, so it carries
        /// the already-placed bunny onto its surface.
        /// </summary>
        public Matrix orientation_mtx = Matrix.Identity;
        Matrix next_orientation_mtx = Matrix.Identity;
        Matrix orientation_floor, orientation_left, orientation_right, orientation_roof;
        /// <summary>
        /// Copied from the flip argument of each playAnimation call. render mirrors the projection
        /// only while this is set and an action is still running.
        /// </summary>
        bool action_is_fliped = false;

        bool infiniteLoop;
        public bool InfiniteLoop
        {
            get { return infiniteLoop; }
            set { infiniteLoop = value; }
        }

        public String PreviousAnimation
        {
            get { return previousAnimation; }
        }

        public String CurrentAnimation
        {
            get { return currentAnimation; }
        }

        /// <summary>
        /// changeOrientationMatrix sets this flag. Once the action finishes, update runs the
        /// Orientation setter again, which rebuilds the matrix from the real orientation.
        /// </summary>
        bool change_orientation_matrix = false;

        public bool isFinishAction
        {
            // Looping cycles do not count here. This is true only when no clip has been played or
            // the Mixer holds no one-shot action, so orientation changes in update wait for
            // actions, not cycles.
            get { return !has_animation || !mixer.hasAction(); }
        }

        public void removeMinigameActions()
        {
            if (minigame != null)
                minigame.removeAllActions();
        }

        public void ClearOldCycle()
        {
            mixer.ClearOldCycle();
        }

        public int CyclesCount()
        {
             return mixer.CyclesCount();
        }

        /// <summary>
        /// Also clears infiniteLoop so the flag matches the now empty cycle list; minigame cycles
        /// are removed only if a minigame object exists.
        /// </summary>
        public void removeAllCycles()
        {
            infiniteLoop = false;
            mixer.removeAllCycles();
            
            if (minigame != null)
                minigame.removeAllCycles();
        }

        public void resetBackgroundCycle()
        {
            removeAllCycles();
            // Zero blend times make the idle cycle start at full weight at once, with no
            // reorientation and no flip.
            playAnimation("Idle/Idle_Look", true, BunnyOrientation.NONE, false, 0f, 0f);
        }

        public void load(ContentManager c, GraphicsDevice device, IServiceProvider s)
        {
            // A separate ContentManager, so putCostume can Unload the textures it loads without
            // releasing the shared meshes and animations held by content.
            textureContent = new ContentManager(s, "Content");
            content = c;
            viewport = device.Viewport;

            RenderOnlyEyes = false;
            RenderShadow = true;

           Yaw = 0.0f;
           Pitch = 0.0f;
           Position = Vector3.Zero;
           
            effect = new BasicEffect(device);
            basic_effect = new BasicEffect(device);
            skin_effect = new SkinnedEffect(device);

            skin = content.Load<SkinMesh>("3DAssets/bunny/bunny_skin");
            skeleton = content.Load<Skeleton>("3DAssets/bunny/bunny_skel");
            // One entry per skeleton bone, all starting as identity, so a render before the first
            // animation has valid matrices to use.
            bones = new Matrix[skeleton.header.nbones];
            bones_costume = new Matrix[skeleton.header.nbones];
		    
            for (int i = 0; i < bones.Length; i++)
            {
                bones[i] = Matrix.Identity;
                bones_costume[i] = Matrix.Identity;
            }
           
            // The Mixer needs both counts: bone poses for skinning and per-sub-mesh poses for the
            // rigid, non-skinned sub-meshes.
            mixer.init(bones.Length, skin.sub_meshes.Length);

            texture = content.Load<Texture2D>("3DAssets/costumes/textures/BunnyNaked"); 
            shadow_texture = content.Load<Texture2D>("3DAssets/bunny/Shadow");
          
            // Every body sub-mesh starts with the base texture; putCostume swaps it out and
            // restores it when given an empty texture name.
            for (int i = 0; i < skin.sub_meshes.Length; i++)
            {
                skin.sub_meshes[i].texture = texture;
            }

            has_animation = false;

            world = Matrix.Identity;
            orientation_mtx = next_orientation_mtx = Matrix.Identity;

            effect.EnableDefaultLighting();
            effect.DirectionalLight1.Enabled = false;
            effect.DirectionalLight2.Enabled = false;

            // Index 2 is the (-60, 60) corner and index 3 the (60, 60) corner, so the strip
            // triangles (0,1,2) and (1,2,3) tile the square without overlapping.
            vertexList[0] = new VertexPositionTexture(new Vector3(-shadow_size, 0, -shadow_size), new Vector2(0,0));
            vertexList[1] = new VertexPositionTexture(new Vector3(shadow_size, 0, -shadow_size), new Vector2(1, 0));
            vertexList[3] = new VertexPositionTexture(new Vector3(shadow_size, 0, shadow_size), new Vector2(1, 1));
            vertexList[2] = new VertexPositionTexture(new Vector3(-shadow_size, 0, shadow_size), new Vector2(0, 1));
                       
            // Bone IDs are looked up by name. They index mixer.pose and bones, and the two ear IDs
            // are the bones that ear dragging overrides.
            bone_ear_left = skeleton.getBoneID("B_Oreille_G2");
            bone_ear_right  = skeleton.getBoneID("B_Oreille_D2");
            bone_center_bunny = skeleton.getBoneID("B_Bassin01");
            bone_foot_left = skeleton.getBoneID("B_BPiedG");
            bone_foot_right = skeleton.getBoneID("B_BPiedD");


            orientation_floor = Matrix.Identity;

            // The wall and roof matrices all rotate about the point (0, 88.79556, 0). For left, a
            // -90 degree Z rotation sends that point to (88.79556, 0, 0), and the translation
            // (-88.79556, 88.79556, 0) brings it back, so the bunny pivots onto the side at that
            // height.
            Vector3 traslacion = new Vector3(-88.79556f, 88.79556f, 0.0f);
            Matrix rotacion = Matrix.CreateRotationZ(MathHelper.ToRadians(-90));
            orientation_left = rotacion * Matrix.CreateTranslation(traslacion); 

            traslacion = new Vector3(88.79556f, 88.79556f, 0.0f);
            rotacion = Matrix.CreateRotationZ(MathHelper.ToRadians(90));
            orientation_right = rotacion * Matrix.CreateTranslation(traslacion);

            // Same pivot with a half turn. 180 degrees sends (0, 88.79556, 0) to (0, -88.79556,
            // 0), and lifting by 177.5911 (twice 88.79556) returns it, so the bunny ends up upside
            // down at the top.
            traslacion = new Vector3(0, 177.5911f, 0);
            rotacion = Matrix.CreateRotationZ(MathHelper.ToRadians(180));
            orientation_roof = rotacion * Matrix.CreateTranslation(traslacion);            
        }

        public void loadMinigame(String name)
        {
            // The name is lowercased before the lookup and before the minigame loads its content,
            // so callers may pass any casing.
            name = name.ToLower();
            minigame = Minigame.getMinigame(name);
            minigame.load(content, name);
            has_minigame = true; 
        }

        public void unloadMinigame()
        {
            // Leaving a minigame also switches off fog and eyes-only rendering; render applies Fog
            // to all three effects.
            Fog.Enabled = false;
            RenderOnlyEyes = false;
            minigame = null;
            has_minigame = false;
        }

        public void putCostume(String skinName, String textureName) 
        {
            // Unloading first releases every texture loaded through textureContent by an earlier
            // call. The base texture came from content and is not affected.
            if (textureContent != null)
                textureContent.Unload();
            
            // A null or empty skin name removes the costume, so update and render skip the costume
            // pass.
            if (String.IsNullOrEmpty(skinName)) 
            {
                costume = null;
                if (texture_costume != null) texture_costume.Dispose();
            }
            else{
                // The costume texture path is the skin path plus "_tex"; for example, skin "Hat"
                // loads "3DAssets/costumes/skins/Hat_tex".
                costume = content.Load<SkinMesh>("3DAssets/costumes/skins/" + skinName);
                texture_costume = textureContent.Load<Texture2D>("3DAssets/costumes/skins/" + skinName + "_tex");
                for (int i = 0; i < costume.sub_meshes.Length; i++)
                {
                    costume.sub_meshes[i].texture = texture_costume;
                }
            }

            // A texture name replaces the body texture on every sub-mesh; an empty one restores
            // the base texture from load.
            if (!String.IsNullOrEmpty(textureName))
            {
                Texture2D textCost = textureContent.Load<Texture2D>("3DAssets/costumes/textures/" + textureName);
                for (int i = 0; i < skin.sub_meshes.Length; i++)
                {
                    skin.sub_meshes[i].texture = null;
                    skin.sub_meshes[i].texture = textCost;
                }
            }
            else
            {
                for (int i = 0; i < skin.sub_meshes.Length; i++)
                    skin.sub_meshes[i].texture = texture;
            }
            
        }
        
        /// <summary>
        /// Only the wall orientations change: LEFT takes the right-wall matrix and RIGHT the left
        /// one. The flag makes update restore the proper matrix once the action ends.
        /// </summary>
        public void changeOrientationMatrix() 
        { 
            if (Orientation == BunnyOrientation.FLOOR || Orientation == BunnyOrientation.ROOF)
                return;

            if (Orientation == BunnyOrientation.LEFT)
                orientation_mtx = orientation_right;
            else if (Orientation == BunnyOrientation.RIGHT)
                orientation_mtx = orientation_left;
            
            change_orientation_matrix = true;
        }

        public void playAnimation(String name, bool is_loop)
        {
            // Uses 0.2 for both blend in and blend out, with no orientation change and no flip.
            const float def_blend_in = 0.2f;
            const float def_blend_out = 0.2f;
            
            playAnimation(name, is_loop, BunnyOrientation.NONE, false, def_blend_in, def_blend_out);
        }

        public void playAnimation(String name, bool is_loop, BunnyOrientation o, bool flip)
        {
            const float def_blend_in = 0.2f;
            const float def_blend_out = 0.2f;
            playAnimation(name, is_loop, o, flip, def_blend_in, def_blend_out);
        }

        /// <summary>
        /// Loads the clip, from the minigame's folder when one is loaded: minigame "x" with name
        /// "Jump" reads "3DAssets/minigames/x/bunny_anim_x_Jump". It then queues any reorientation,
        /// starts the clip as an action or a cycle, and calls update(0).
        /// </summary>
        public void playAnimation(String name, bool is_loop, BunnyOrientation o, bool flip, float blend_in, float blend_out)
        {
            dancing = name == "Interactions/Dance/Dance_all";
            // Eyes-only rendering is on exactly while this named clip is the latest one started;
            // starting any other clip turns it off.
            RenderOnlyEyes = name == ("bunny_anim_standby_night");

            infiniteLoop = is_loop;
            previousAnimation = currentAnimation;
            currentAnimation = name;

            if (_has_minigame)
            {
                minigame.loadAnimation(content, name);
                String minigameName = minigame.Name;
                curr_anim = content.Load<Animation>("3DAssets/minigames/" + minigameName + "/bunny_anim_" + minigameName + "_" + name);
            }
            else
            {
                curr_anim = content.Load<Animation>("3DAssets/bunny/anims/" + name);
            }

            // Reset on every call; update reads it only when next_orientation differs from
            // orientation.
            next_orientation_mtx = Matrix.Identity;
            action_is_fliped = flip;
            
            // NONE leaves the orientation alone. A different target stores next_orientation and
            // its matrix now, and update applies them once the action finishes.
            if (o != BunnyOrientation.NONE)
            {
                if (o != orientation) //cuando la animacion debe ir seguida de una reorientacion
                {
                    blend_out = 0f; //no se puede usar blendout con reorientar lado a lado

                    next_orientation = o;

                    Matrix rotacion = Matrix.Identity;
                    Matrix mtx_start = curr_anim.raw_frames[0].mtx;
                    Matrix mtx_end = curr_anim.raw_frames[(int)(curr_anim.header.nframes - 1) * curr_anim.header.nbones].mtx;

                    Vector3 traslacionStart = mtx_start.Translation;
                    Vector3 traslacionEnd = mtx_end.Translation;


                    if (o == BunnyOrientation.FLOOR)
                    {
                        next_orientation_mtx = orientation_floor;
                    }
                    else if (o == BunnyOrientation.LEFT)
                    {
                        next_orientation_mtx = orientation_left;
                    }
                    else if (o == BunnyOrientation.RIGHT)
                    {
                        next_orientation_mtx = orientation_right;
                    }
                    else if (o == BunnyOrientation.ROOF)
                    {
                        next_orientation_mtx = orientation_roof;
                    }
                }

                // A flipped clip on a wall takes the opposite wall's matrix at once. It keeps it
                // until the Orientation setter, a queued reorientation, or the restore flag in
                // update replaces it.
                if (orientation == BunnyOrientation.RIGHT && flip == true)
                    orientation_mtx = orientation_left;
                else if (orientation == BunnyOrientation.LEFT && flip == true)
                    orientation_mtx = orientation_right;
            }

            has_animation = true;
            // Non-looping clips become Mixer actions, which isFinishAction tracks; looping clips
            // become cycles, which it ignores.
            if (is_loop == false)
            {
                mixer.playAction(curr_anim, blend_in, blend_out);
                if (_has_minigame)
                    minigame.playAnimation(false, blend_in, blend_out);
            }
            else
            {
                mixer.playCycle(curr_anim, blend_in, blend_out);
                if (_has_minigame)
                    minigame.playAnimation(true, blend_in, blend_out);
            }

              // For these flipped clips on a wall, changeOrientationMatrix also sets the restore
              // flag, so update resets the matrix once the action ends.
              if(flip == true && (name == "Interactions/Tummy/Poke2" || name.Contains("Interactions/Run/") ) )
                    changeOrientationMatrix();
           
            //para que se actualizen los huesos al llamar a esta funcion
            this.update(0.0f);
        }//fin funcion playAnimation

        public void update(float elapsed)
        {
            // Zoom overwrites the Z of Position on every update, so any Z set through Position or
            // updateTouchPose is replaced here.
            bunny_position.Z = Zoom;
            // Callers pass milliseconds: 16 ms becomes 0.016 s for the Mixer and the minigame.
            elapsed /= 1000.0f; // seconds

            if (has_animation)
            {
                mixer.update(elapsed);

                // This runs after mixer.update, so the switch happens in the same frame the action
                // ends, and this frame's bones already use the new matrix.
                if (next_orientation != orientation && isFinishAction)
                {
                    orientation_mtx = next_orientation_mtx;
                    orientation = next_orientation;
                }


                if (change_orientation_matrix && isFinishAction == true) 
                {
                    change_orientation_matrix = false;
                    // Assigning the current orientation again rebuilds orientation_mtx from it,
                    // which undoes the swap made by changeOrientationMatrix.
                    Orientation = orientation;
                }

                // The placement matrix turns yaw about Y and pitch about Z, moves to Position,
                // then applies the surface orientation. render, renderShadow and the touch tests
                // rebuild the same product.
                Matrix M = Matrix.CreateRotationY(Yaw)
                         * Matrix.CreateRotationZ(Pitch)
                         * Matrix.CreateTranslation(Position)
                         * orientation_mtx;

                // The root bone is skinned as in the loop below but without placement, so render
                // can place the floor shadow under the animated root and add the placement
                // separately.
                shadow_bone_mtx = skeleton.bind_transform[0] * (mixer.pose[0] * Matrix.Invert(skeleton.bones[0].mtx_transform));

                for (int i = 0; i < bones.Length; i++)
                {
                    // The ear overrides replace only the translation of the posed bone, keeping
                    // its rotation, and use the positions set by updateTouch.
                    Matrix m = mixer.pose[i] * M;
                    if (EarLeftTouch && i == bone_ear_left)
                        m.Translation = ear_left_pos;

                    if (EarRightTouch && i == bone_ear_right)
                        m.Translation = ear_right_pos;

                    Matrix M_inv = Matrix.Invert(skeleton.bones[i].mtx_transform);

                    Matrix mtx = m * M_inv;

                    // The skinning matrix is bind_transform times the placed pose times the
                    // inverse of the bone's mtx_transform. It already includes the placement,
                    // which is why skinned sub-meshes get only world when drawn.
                    bones[i] = skeleton.bind_transform[i] * mtx;
                    bones_costume[i] = bones[i];

                    // Costume bones reuse the same placed pose m with the costume's own
                    // transforms. Bones the costume lacks keep the body matrix copied above.
                    if (costume != null)
                    {
                        SkinMesh.SkinSubMesh.TCostumeBone cb = costume.getCostumeBone(i);

                        if (cb != null)
                        {
                            Matrix costume_M_inv = Matrix.Invert(cb.mtx_transform);

                            Matrix costume_mtx = m * costume_M_inv;

                            bones_costume[i] = cb.mtx * costume_mtx;
                        }
                    }
                }

                // The minigame receives the same placement matrix as the body.
                if (_has_minigame)
                    minigame.update(elapsed, M);
            }
            else
            {
                currentAnimation = string.Empty;
            }
        }//fin funcion update

        private void renderShadow(GraphicsDevice device, Matrix world, Matrix view, Matrix projection)
        {
            // This is the same placement as the body, kept only for FLOOR or NONE. Other
            // orientations use identity because render already builds the wall or roof position
            // and rotation into the world matrix passed in.
            Matrix sombra_matrix = Matrix.CreateRotationY(Yaw)
                         * Matrix.CreateRotationZ(Pitch)
                         * Matrix.CreateTranslation(Position)
                         * orientation_mtx;

            if (orientation != BunnyOrientation.FLOOR && orientation != BunnyOrientation.NONE)
            {
                sombra_matrix = Matrix.Identity;
            }

            // The vertex buffer is cleared before DrawUserPrimitives, and BlendState is saved here
            // and restored after the draw, so alpha blending does not carry into later draws.
            device.SetVertexBuffer(null);
            BlendState tmp_bs_state = device.BlendState;
            device.BlendState = BlendState.AlphaBlend;

            basic_effect.TextureEnabled = true;
            basic_effect.Texture = shadow_texture;
            basic_effect.World = world * sombra_matrix;
            basic_effect.View = view;
            basic_effect.Projection = projection;
            basic_effect.DiffuseColor = shadow_color.ToVector3();
            basic_effect.LightingEnabled = false;

            basic_effect.CurrentTechnique.Passes[0].Apply();
            device.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertexList, 0, 2);
            device.BlendState = tmp_bs_state;
        }

        private void renderSkinMesh(GraphicsDevice device, Matrix world, Matrix view, Matrix proj, SkinMesh skin, Matrix[] bones, Mixer mixer)
        {
            // The rigid sub-meshes need this placement because their Mixer pose is not yet placed;
            // skinned ones already carry it in their bone matrices.
            Matrix M = Matrix.CreateRotationY(Yaw)
                * Matrix.CreateRotationZ(Pitch)
                * Matrix.CreateTranslation(Position)
                * orientation_mtx;

            for (int i = 0; i < skin.sub_meshes.Length; i++)
            {
                SkinMesh.SkinSubMesh mesh = skin.sub_meshes[i];

                if (mesh.header.has_skinning == 0) //es para los ojos :-|
                {
                    if (!RenderOnlyEyes || i == mesh_eye_left_id || i == mesh_eye_right_id)
                    {
                        // The pose goes into local_world only for this draw, and the stored value
                        // is put back afterwards, so the sub-mesh keeps its own local_world
                        // between frames.
                        Matrix local_world = mesh.local_world;

                        if (has_animation)
                            mesh.local_world = mixer.pose_meshes[i];

                        effect.World = world * M;
                        effect.View = view;
                        effect.Projection = proj;

                        mesh.render(device, effect);

                        mesh.local_world = local_world;
                    }
                }
                else if (!RenderOnlyEyes)
                {
                    // Bone matrices are set again for each skinned sub-mesh, from bones or
                    // bones_costume depending on which mesh is drawn.
                    skin_effect.SetBoneTransforms(bones);
                    skin_effect.World = world;
                    skin_effect.View = view;
                    skin_effect.Projection = proj;

                    mesh.render(device, skin_effect);
                }
            }
        }//fin funcion renderSkinMesh

        public void render(float totalSeconds, GraphicsDevice device, Matrix view, Matrix aproj)
        {
            Fog.apply(effect);
            Fog.apply(basic_effect);
            Fog.apply(skin_effect);

            // Only the drawing projection is mirrored. The shadow gets the unmirrored aproj and
            // mirrors its X position by hand instead.
            Matrix proj = aproj;

            // An X scale of -1 mirrors everything drawn while a flipped action runs; once only
            // cycles remain, the normal projection returns.
            if (action_is_fliped && !isFinishAction)
            {
                proj *= Matrix.CreateScale(new Vector3(-1f, 1f, 1f));
            }

            RasterizerState rs_state = device.RasterizerState;
            // Culling is off for these draws, so mirrored geometry, whose winding is reversed, is
            // not culled away; the previous state is restored at the end.
            device.RasterizerState = RasterizerState.CullNone;

            renderSkinMesh(device, world, view, proj, skin, bones, mixer);

            // The costume uses the same Mixer but its own bone matrices, and eyes-only mode hides
            // it.
            if (costume != null && RenderOnlyEyes == false)
                renderSkinMesh(device, world, view, proj, costume, bones_costume, mixer);

            if (_has_minigame)
                minigame.render(device, this, view, proj, world);

            // sombra
            if (!RenderOnlyEyes && RenderShadow)
            {
                // The default source is the root skinning matrix, which includes placement. FLOOR
                // and NONE use the unplaced root matrix instead, because renderShadow adds
                // placement itself in those cases.
                Vector3 pos_z0 = bones[0].Translation;
                if (orientation == BunnyOrientation.NONE || orientation == BunnyOrientation.FLOOR)
                    pos_z0 = shadow_bone_mtx.Translation;

                Matrix mtx_tras_sombra = Matrix.Identity;

                // The branch follows next_orientation, so the shadow moves to the target surface
                // as soon as a reorientation is queued, before the action ends.
                if (next_orientation == BunnyOrientation.FLOOR)
                {
                    // A root at (12, 40, 5) gives a shadow centred at (12, 0, 5). X is negated
                    // when the last clip was flipped, to follow the mirrored body.
                    pos_z0.Y = 0;
                    if (action_is_fliped) pos_z0.X = -pos_z0.X;
                    mtx_tras_sombra = world * Matrix.CreateTranslation(pos_z0);
                }
                else if (next_orientation == BunnyOrientation.LEFT)
                {
                    // Walls pin X at plus or minus 93.99051 and raise Y by 10. A 90 degree Z turn
                    // stands the flat quad upright against the wall.
                    pos_z0.X = -93.99051f;
                    pos_z0.Y += 10;
                    mtx_tras_sombra = world * Matrix.CreateRotationZ(MathHelper.ToRadians(90)) * Matrix.CreateTranslation(pos_z0);
                }
                else if (next_orientation == BunnyOrientation.RIGHT)
                {
                    pos_z0.X = 93.99051f;
                    pos_z0.Y += 10;
                    mtx_tras_sombra = world * Matrix.CreateRotationZ(MathHelper.ToRadians(90)) * Matrix.CreateTranslation(pos_z0);
                }
                else if (next_orientation == BunnyOrientation.ROOF)
                {
                    // The roof pins Y at 177 and keeps the quad flat, mirroring X for flipped
                    // clips as the floor case does.
                    pos_z0.Y = 177f;
                    if (action_is_fliped) pos_z0.X = -pos_z0.X;
                    mtx_tras_sombra = world * Matrix.CreateTranslation(pos_z0);
                }

                renderShadow(device, mtx_tras_sombra, view, aproj);
            }
            device.RasterizerState = rs_state;
        }//fin funcion render

        public enum EyesTouch
        {
            NOT_TOUCH = 0,
            TOUCH_LEFT = 1,
            TOUCH_RIGHT = 2
        }

        /// <summary>
        /// Projects the placed positions of the two eye sub-meshes to screen and tests each against
        /// a sphere of the given radius around position. Left is tested first, so when both are in
        /// reach the result is TOUCH_LEFT.
        /// </summary>
        public EyesTouch touchEyes(Vector3 position, float radius, Matrix view, Matrix proj)
        {
            Matrix M = Matrix.CreateRotationY(Yaw)
                    * Matrix.CreateRotationZ(Pitch)
                    * Matrix.CreateTranslation(Position)
                    * orientation_mtx;

            Matrix m = mixer.pose_meshes[mesh_eye_left_id] * M;
            Vector3 eye_position_left = m.Translation;
            Vector3 pos_screen = viewport.Project(eye_position_left, proj, view, world);

            m = mixer.pose_meshes[mesh_eye_right_id] * M;
            Vector3 eye_position_right = m.Translation;
            Vector3 pos_screen2 =  viewport.Project(eye_position_right, proj, view, world);
            
            BoundingSphere bs = new BoundingSphere(position, radius);
            ContainmentType ct;

            bs.Contains(ref pos_screen, out ct);
            if (ct == ContainmentType.Contains || ct == ContainmentType.Intersects)
                return EyesTouch.TOUCH_LEFT;

            bs.Contains(ref pos_screen2, out ct);
            if (ct == ContainmentType.Contains || ct == ContainmentType.Intersects)
                return EyesTouch.TOUCH_RIGHT;

            return EyesTouch.NOT_TOUCH;
        }

        /// <summary>
        /// For the current orientation, picks a screen anchor for each ear and a blocking
        /// threshold. A touched ear within 100 units of its anchor gets ear_*_pos moved to the
        /// pointer, unprojected at that ear bone's screen depth.
        /// </summary>
        public void updateTouch(Vector3 position, Matrix view, Matrix proj)
        {
            bool isExalted = false;
            Vector3 pos_left, pos_right;

            Matrix M = Matrix.CreateRotationY(Yaw)
                    * Matrix.CreateRotationZ(Pitch)
                    * Matrix.CreateTranslation(Position)
                    * orientation_mtx;

            // Anchors and thresholds are screen coordinates compared with position; NONE returns
            // without changing anything.
            switch (orientation)
            {
                case BunnyOrientation.FLOOR:
                    pos_right = new Vector3(150.0f, 205, 0); //p1 E B
                    pos_left = new Vector3(330.0f, 205, 0); //p2 E B

                    // When isExalted is true, neither ear moves. On FLOOR that happens when the
                    // pointer's Y is under 125.
                    isExalted = position.Y < 125.0f;
                    break;

                case BunnyOrientation.LEFT:
                    pos_right = new Vector3(465.0f, 340.0f, 0); //p2 F A  
                    pos_left = new Vector3(465.0f, 520.0f, 0); //p1 F A  

                    isExalted = position.X > 430.0f;
                    break;

                case BunnyOrientation.RIGHT:
                    pos_left = new Vector3(14.0f, 340.0f, 0); //p1 D C
                    pos_right = new Vector3(14.0f, 520.0f, 0); //p2  D C  

                    isExalted = position.X < 50.0f;
                    break;

                case BunnyOrientation.ROOF:
                    pos_left = new Vector3(150.0f, 625.0f, 0);//H G
                    pos_right = new Vector3(330.0f, 625.0f, 0);//H G

                    isExalted = position.Y > 650.0f;
                    break;

                default:
                    return;
            }

            if (EarLeftTouch)
            {
                Vector3 diff = position - pos_left;
                // On FLOOR, a pointer at (360, 230) lies (30, 25) from (330, 205), a distance of
                // about 39. Its Y of 230 is not under 125, so the left ear follows it.
                if (diff.Length() <= 100.0f && isExalted == false)
                {
                    Matrix m = mixer.pose[bone_ear_left] * M;
                    Vector3 pos_w = m.Translation;
                    Vector3 pos_s = viewport.Project(pos_w, proj, view, world);

                    Vector3 pos_d = position;
                    // Taking Z from the projected bone keeps the ear at its current depth, so only
                    // its position in the screen plane changes.
                    pos_d.Z = pos_s.Z;

                    ear_left_pos = viewport.Unproject(pos_d, proj, view, world);
                }
            }

            if (EarRightTouch)
            {
                if ((position - pos_right).Length() <= 100.0f && isExalted == false)
                {
                    Matrix m = mixer.pose[bone_ear_right] * M;
                    Vector3 pos_w = m.Translation;
                    Vector3 pos_s = viewport.Project(pos_w, proj, view, world);

                    Vector3 pos_d = position;
                    pos_d.Z = pos_s.Z;

                    ear_right_pos = viewport.Unproject(pos_d, proj, view, world);
                }
            }
        }

        /// <summary>
        /// Casts a ray from the pointer's unprojected near-plane point toward its far-plane point
        /// and tests it against a sphere of radiusMesh around the minigame mesh's pose translation.
        /// Any other minigame type, or no minigame, returns false.
        /// </summary>
        public bool touchMeshMinigame(int meshId, Vector3 position, float radiusMesh, Matrix view, Matrix proj)
        {
            if (_has_minigame && minigame != null)
            {
                if (minigame.GetType() == typeof(MinigameStandard) || minigame.GetType() == typeof(MinigameMulti))
                {
                    Vector3 nearPointMouse = new Vector3(position.X, position.Y, 0.0f);
                    Vector3 farPointMouse = new Vector3(position.X, position.Y, 1.0f);
                    Vector3 vNear = viewport.Unproject(nearPointMouse, proj, view, world);
                    Vector3 vFar = viewport.Unproject(farPointMouse, proj, view, world);
                    Vector3 vDireccion = vFar - vNear;
                    vDireccion.Normalize();
                    Ray rayFromMouseToInfinite = new Ray(vNear, vDireccion);

                    if (minigame.GetType() == typeof(MinigameStandard))
                        sphereMesh = new BoundingSphere(((minigame as MinigameStandard).mixer_minigame.pose_meshes[meshId].Translation), radiusMesh);
                    else
                        sphereMesh = new BoundingSphere(((minigame as MinigameMulti).minigames[(minigame as MinigameMulti).minigames.Length - 1].mixer_minigame.pose_meshes[meshId].Translation), radiusMesh);

                    return rayFromMouseToInfinite.Intersects(sphereMesh) != null;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the same screen-space sphere test as touchEyes, for one bone of the Mixer pose
        /// after placement.
        /// </summary>
        public bool touchBone(int bone_id, Vector3 position, float radius, Matrix view, Matrix proj)
        {
            Matrix M = Matrix.CreateRotationY(Yaw)
                   * Matrix.CreateRotationZ(Pitch)
                   * Matrix.CreateTranslation(Position)
                   * orientation_mtx;
            Matrix m = mixer.pose[bone_id] * M;
            Vector3 pos_w = m.Translation;
            Vector3 pos_s = viewport.Project(pos_w, proj, view, world);

            BoundingSphere bs = new BoundingSphere(position, radius);
            ContainmentType ct;
            bs.Contains(ref pos_s, out ct);
            if (ct == ContainmentType.Contains || ct == ContainmentType.Intersects)
            {
                return true;
            }

            return false;
        }

        public void beginTouchPose()
        {
            first_touch_pose = true;
        }

        /// <summary>
        /// Unprojects the current and previous pointer positions at the root bone's screen depth
        /// and adds their world difference to Position, so the bunny moves by the world distance
        /// that matches the pointer's move at that depth.
        /// </summary>
        public void updateTouchPose(Vector3 position, Matrix view, Matrix proj)
        {
            if (first_touch_pose == false)
            {
                Matrix m = mixer.pose[0];

                Vector3 pos_bone_w = m.Translation;
                Vector3 pos_bone_s = viewport.Project(pos_bone_w, proj, view, world);

                Vector3 pos_current_mouse = position;
                pos_current_mouse.Z = pos_bone_s.Z;

                Vector3 pos_current_mouse_w = viewport.Unproject(pos_current_mouse, proj, view, Matrix.Identity);

                Vector3 pos_prev_mouse = prev_mouse_pos;
                pos_prev_mouse.Z = pos_bone_s.Z;

                Vector3 pos_prev_mouse_w = viewport.Unproject(pos_prev_mouse, proj, view, Matrix.Identity);

                Vector3 diff_mouse_w = pos_current_mouse_w - pos_prev_mouse_w;

                // The next update overwrites Position.Z with Zoom, so only the X and Y of the drag
                // last.
                Position += diff_mouse_w;
            }
            // Clearing the flag and storing the pointer on every call makes the next call measure
            // from this one.
            first_touch_pose = false;
            prev_mouse_pos = position;
        }
    }
}
