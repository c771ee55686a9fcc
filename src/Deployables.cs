/*
 * Tints certain deployables with their owner's configured skin color. It hooks
 * CharacterMaster.AddDeployable and, once the game has registered the deployable, colors the
 * materials of its renderer. The color is read from Main.survivorConfig, which must exist before
 * any deployable is added; SurvivorConfig's constructor creates this class after it fills its
 * entries.
 */
using RoR2;
using UnityEngine;

namespace SkinTuning
{
    public class Deployables
    {
        public Deployables()
        {
            On.RoR2.CharacterMaster.AddDeployable += OnDeploy;
        }

        public void OnDeploy(On.RoR2.CharacterMaster.orig_AddDeployable orig, CharacterMaster self, Deployable deployable, DeployableSlot slot)
        {
            // The original runs first, so the game registers the deployable unchanged, and only
            // its materials are touched afterwards.
            orig(self, deployable, slot);

            switch (slot)
            {
                case DeployableSlot.EngiMine:
                case DeployableSlot.EngiTurret:
                case DeployableSlot.LoaderPylon:
                case DeployableSlot.EngiSpiderMine:
                // Slots are matched by raw value as well as by name; every other slot falls
                // through untouched.
                case (DeployableSlot)15:
                case (DeployableSlot)17:
                case (DeployableSlot)21:
                    SurvivorIndex survivorIndex = SurvivorCatalog.GetSurvivorIndexFromBodyIndex(self.backupBodyIndex);
                    // Default for non-player masters or survivors with no entry: white, the
                    // neutral value of 255 cast to a Color, so the deployable looks as it is.
                    Color skinColor = Color.white;
                    // Only player-controlled masters are tinted. ColorEntry converts to Color by
                    // dividing by 255, so an entry of (510, 255, 0) gives (2, 1, 0).
                    if (self.playerCharacterMasterController && Main.survivorConfig.entries.ContainsKey(survivorIndex)) 
                        skinColor = Main.survivorConfig.entries[survivorIndex];

                    Transform model = deployable.GetComponent<ModelLocator>()?.modelTransform;
                    if (model is null)
                    {
                        model = deployable.GetComponent<RoR2.Projectile.ProjectileController>()?.ghost?.transform ?? deployable.transform;
                    }
                    // Only the first renderer found is tinted, and a skinned mesh is preferred
                    // over a plain mesh.
                    Renderer renderer = model.GetComponentInChildren<SkinnedMeshRenderer>();
                    if (renderer is null)
                        renderer = model.GetComponentInChildren<MeshRenderer>();
                    if (renderer)
                    {
                        // In Unity, renderer.materials returns this renderer's own material
                        // instances, so other objects using the same asset keep their color; each
                        // material keeps its own alpha.
                        foreach (Material material in renderer.materials)
                            material.color = skinColor.AlphaMultiplied(material.color.a);
                    }
                    break;
            }
        }
    }
}
