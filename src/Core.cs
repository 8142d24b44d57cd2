/*
 * Adds a charge-and-throw fireball to each VR hand, driven by the joystick button on that hand's
 * controller. OnSceneWasLoaded stores the body input component and both hand grabbers in static
 * fields. OnUpdate then runs ProcessHand once per hand each frame, which moves that hand through
 * idle, charging, ready and cooldown. A launched ball is watched by the TrackFireball coroutine;
 * on contact, Explode pushes rigidbodies, damages components it finds by type name through
 * reflection, and plays a short flash. Cooldown ends when a delayed coroutine writes the hand's
 * state field directly.
 */
using System;
using MelonLoader;
using UnityEngine;
using Il2CppHurricaneVR.Framework.Shared;
using Il2CppHurricaneVR.Framework.Core.Grabbers;
using Il2Cpp;

[assembly: MelonInfo(typeof(FireballMod.Core), "FireballMod", "1.0.0", "FireballMod")]

namespace FireballMod
{
    public class Core : MelonMod
    {
        /// <summary>
        /// Static and set only when a non-menu scene loads; OnUpdate does nothing while this is
        /// null.
        /// </summary>
        public static HVRHexaBodyInputs playerInputs;
        public static HVRHandGrabber leftHand;
        public static HVRHandGrabber rightHand;

        private GameObject leftFireball;
        private GameObject rightFireball;
        /// <summary>
        /// Press in Idle starts Charging; release in Charging goes to Ready, or to Cooldown if
        /// charge is too low; press in Ready shoots and enters Cooldown. ProcessHand has no
        /// Cooldown case, so input is ignored until the coroutine resets the state to Idle.
        /// </summary>
        private enum State { Idle, Charging, Ready, Cooldown }
        private State leftState = State.Idle;
        private State rightState = State.Idle;
        private float leftCharge;
        private float rightCharge;
        /// <summary>
        /// Button state from the previous frame, used to detect press and release edges.
        /// </summary>
        private bool wasLeftStick;
        private bool wasRightStick;

        /// <summary>
        /// Charge gained per second, so full charge (1.0) takes about 0.83 s of holding.
        /// </summary>
        private const float CHARGE_SPEED = 1.2f;
        private const float MAX_CHARGE = 1.0f;
        private const float MIN_SIZE = 0.06f;
        private const float MAX_SIZE = 0.35f;
        private const float SHOOT_SPEED = 30f;
        private const float COOLDOWN = 0.4f;
        /// <summary>
        /// Needs roughly 0.125 s of holding at CHARGE_SPEED before a release arms the ball.
        /// </summary>
        private const float MIN_CHARGE_TO_SHOOT = 0.15f;

        public override void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
            if (sceneName == "MainMenuScene") return;

            // The rig is looked up by its exact object name; if it is missing, the method returns
            // without changing the static fields.
            GameObject player = GameObject.Find("Hexa4Rig26.10.23");
            if (player == null)
            {
                LoggerInstance.Warning("Hexa4Rig26.10.23 не найден!");
                return;
            }

            // Assigned before the hand check, so OnUpdate can run with missing hands; ProcessHand
            // then returns early for each null hand.
            playerInputs = player.GetComponentInChildren<HVRHexaBodyInputs>();
            // The null-conditional keeps a missing child from throwing and leaves the hand null.
            leftHand = player.transform.Find("Physics LeftHand")?.GetComponent<HVRHandGrabber>();
            rightHand = player.transform.Find("Physics RightHand")?.GetComponent<HVRHandGrabber>();

            if (leftHand == null || rightHand == null)
            {
                LoggerInstance.Warning("Руки не найдены!");
                return;
            }

            LoggerInstance.Msg("FireballMod загружен! Взрыв через корутину.");
        }

        public override void OnUpdate()
        {
            if (playerInputs == null) return;

            bool leftStick = playerInputs.LeftController.JoystickButtonState.Active;
            bool rightStick = playerInputs.RightController.JoystickButtonState.Active;

            ProcessHand(true, leftStick, wasLeftStick, ref leftState, ref leftFireball, ref leftCharge, leftHand);
            ProcessHand(false, rightStick, wasRightStick, ref rightState, ref rightFireball, ref rightCharge, rightHand);

            // Saved only after both hands are processed, so each ProcessHand call compares this
            // frame against the last one.
            wasLeftStick = leftStick;
            wasRightStick = rightStick;
        }

        /// <summary>
        /// The ref parameters let one method update either hand's own fields; isLeft only tells the
        /// cooldown coroutine which state field to reset.
        /// </summary>
        private void ProcessHand(bool isLeft, bool stick, bool wasStick, ref State state, ref GameObject ball, ref float charge, HVRHandGrabber hand)
        {
            if (hand == null) return;

            switch (state)
            {
                case State.Idle:
                    // Rising edge: pressed this frame but not last frame.
                    if (stick && !wasStick)
                    {
                        state = State.Charging;
                        ball = CreateBall(hand.transform);
                        charge = 0f;
                    }
                    break;

                case State.Charging:
                    // On the frame after the press, stick and wasStick are both true, so charging
                    // begins in the else branch until the button is released.
                    if (!stick && wasStick)
                    {
                        // Example: releasing after 0.1 s leaves charge at 0.12, below 0.15, so the
                        // ball is destroyed and the hand goes to cooldown.
                        if (charge < MIN_CHARGE_TO_SHOOT)
                        {
                            CancelBall(ref ball);
                            state = State.Cooldown;
                            MelonCoroutines.Start(ResetAfterCooldown(isLeft));
                        }
                        else
                        {
                            state = State.Ready;
                        }
                    }
                    else
                    {
                        // Example: holding for 0.5 s gives 0.6; holding for 1 s gives 1.2, which
                        // is clamped to 1.0.
                        charge += Time.deltaTime * CHARGE_SPEED;
                        if (charge > MAX_CHARGE) charge = MAX_CHARGE;
                        UpdateBall(ball, charge);
                    }
                    break;

                case State.Ready:
                    // While Ready, the ball stays on the hand at its last size and charge no
                    // longer grows; the next press launches it.
                    if (stick && !wasStick)
                    {
                        Shoot(ball, hand.transform, charge);
                        // TrackFireball now owns the ball, so the hand drops its reference.
                        ball = null;
                        state = State.Cooldown;
                        MelonCoroutines.Start(ResetAfterCooldown(isLeft));
                    }
                    break;
            }
        }

        private GameObject CreateBall(Transform hand)
        {
            GameObject ball = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // The held ball has no collider; Shoot adds one at launch.
            UnityEngine.Object.Destroy(ball.GetComponent<Collider>());
            ball.name = "Fireball";
            ball.transform.SetParent(hand);
            // The offset is in the hand's local space, so the ball follows the hand.
            ball.transform.localPosition = new Vector3(0f, 0.05f, 0.12f);
            ball.transform.localRotation = Quaternion.identity;
            ball.transform.localScale = Vector3.one * MIN_SIZE;

            Renderer r = ball.GetComponent<Renderer>();
            Material mat = new Material(Shader.Find("Standard"));
            mat.EnableKeyword("_EMISSION");
            mat.SetColor("_EmissionColor", new Color(1f, 0.1f, 0f) * 3f);
            mat.color = new Color(1f, 0.35f, 0f);
            r.material = mat;

            Light light = ball.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(1f, 0.5f, 0f);
            light.intensity = 1.5f;
            light.range = 0.6f;

            return ball;
        }

        private void UpdateBall(GameObject ball, float charge)
        {
            if (ball == null) return;

            // Example: charge 0.5 gives a size of 0.06 + 0.29 × 0.5 = 0.205.
            float ratio = charge / MAX_CHARGE;
            float size = Mathf.Lerp(MIN_SIZE, MAX_SIZE, ratio);
            ball.transform.localScale = Vector3.one * size;

            Renderer r = ball.GetComponent<Renderer>();
            if (r != null)
            {
                Color emission = Color.Lerp(new Color(1f, 0.4f, 0f), new Color(1f, 0.05f, 0f), ratio);
                // The emission multiplier rises from 2 to 6 with charge, so a fuller ball glows
                // brighter.
                r.material.SetColor("_EmissionColor", emission * Mathf.Lerp(2f, 6f, ratio));
                r.material.color = emission;
            }

            Light light = ball.GetComponent<Light>();
            if (light != null)
            {
                light.intensity = Mathf.Lerp(1.5f, 5f, ratio);
                light.range = Mathf.Lerp(0.6f, 2.5f, ratio);
            }
        }

        private void Shoot(GameObject ball, Transform hand, float charge)
        {
            if (ball == null) return;
            // Detached from the hand so the ball moves on its own in world space.
            ball.transform.SetParent(null);

            SphereCollider col = ball.AddComponent<SphereCollider>();
            // 0.5 in local units matches the sphere primitive's own radius, so the collider scales
            // with the ball.
            col.radius = 0.5f;
            col.isTrigger = false;

            Rigidbody rb = ball.AddComponent<Rigidbody>();
            rb.useGravity = false;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

            float minSpeed = 18f;
            // Example: charge 0.15 gives 18 + 12 × 0.15 = 19.8; full charge gives 30.
            float finalSpeed = Mathf.Lerp(minSpeed, SHOOT_SPEED, charge / MAX_CHARGE);
            // Aimed along the hand's forward axis, not the ball's.
            rb.velocity = hand.forward * finalSpeed;

            MelonCoroutines.Start(TrackFireball(ball, charge));
        }

        private void CancelBall(ref GameObject ball)
        {
            if (ball != null)
            {
                UnityEngine.Object.Destroy(ball);
                ball = null;
            }
        }

        /// <summary>
        /// Iterators cannot take ref parameters, so the hand is chosen by isLeft and its state
        /// field is written directly.
        /// </summary>
        private System.Collections.IEnumerator ResetAfterCooldown(bool isLeft)
        {
            yield return new WaitForSeconds(COOLDOWN);
            if (isLeft) leftState = State.Idle;
            else rightState = State.Idle;
        }

        // Корутина: ждёт столкновение и взрывает
        private System.Collections.IEnumerator TrackFireball(GameObject ball, float charge)
        {
            // Даём 0.05с чтобы шар отлетел от руки
            yield return new WaitForSeconds(0.05f);

            // The five-second lifetime is timed from after the initial delay.
            float startTime = Time.time;
            float checkRadius = 0.4f;

            // Ends when the ball is destroyed elsewhere (Unity null) or after five seconds.
            while (ball != null && Time.time - startTime < 5f)
            {
                Vector3 pos = ball.transform.position;
                // The check radius is fixed at 0.4 and does not depend on the ball's size.
                Collider[] hits = Physics.OverlapSphere(pos, checkRadius);

                // The first collider that is neither the ball nor a trigger causes the explosion;
                // the remaining hits are not examined.
                foreach (var hit in hits)
                {
                    // Игнорируем сам шар
                    if (hit.gameObject == ball) continue;
                    // Игнорируем триггеры
                    if (hit.isTrigger) continue;

                    // Столкновение! Взрыв
                    Explode(pos, charge);
                    UnityEngine.Object.Destroy(ball);
                    yield break;
                }
                yield return null;
            }

            // On timeout the ball is removed without exploding.
            if (ball != null) UnityEngine.Object.Destroy(ball);
        }

        private void Explode(Vector3 position, float charge)
        {
            // Example: charge 0.5 gives radius 2.5, force 800 and damage 65.
            float ratio = Mathf.Clamp01(charge / MAX_CHARGE);
            float radius = Mathf.Lerp(1.5f, 3.5f, ratio);
            float force = Mathf.Lerp(400f, 1200f, ratio);
            float damage = Mathf.Lerp(30f, 100f, ratio);

            Collider[] hits = Physics.OverlapSphere(position, radius);
            // Runs once per collider, so an object with several colliders in range gets force and
            // damage once for each.
            foreach (Collider col in hits)
            {
                Rigidbody rb = col.GetComponent<Rigidbody>();
                if (rb != null) rb.AddExplosionForce(force, position, radius, 1f, ForceMode.Impulse);
                ApplyDamage(col.gameObject, position, damage, radius);
            }

            SpawnExplosionEffect(position, radius);
        }

        private void ApplyDamage(GameObject target, Vector3 hitPosition, float damage, float radius)
        {
            // Looks on the hit object first, then only on its immediate parent.
            Component stickHealth = FindIl2CppComponent(target, "StickHealth");
            if (stickHealth == null && target.transform.parent != null)
                stickHealth = FindIl2CppComponent(target.transform.parent.gameObject, "StickHealth");
            if (stickHealth == null) return;

            Type type = stickHealth.GetType();
            float dist = Vector3.Distance(hitPosition, target.transform.position);
            // Linear falloff measured to the target's transform, not to the collider surface.
            // Example: damage 65, radius 2.5, distance 1 gives 65 × 0.6 = 39; anything at or
            // beyond the radius gets 0.
            float dmg = damage * Mathf.Clamp01(1f - dist / radius);

            // The three methods are tried in order; the first that exists and invokes without
            // throwing ends the method.
            var hitByBullet = type.GetMethod("HitByBullet");
            if (hitByBullet != null)
            {
                try { hitByBullet.Invoke(stickHealth, new object[] { hitPosition, dmg, false }); return; } catch {}
            }

            var generalDmg = type.GetMethod("ReceivedGeneralDamage");
            if (generalDmg != null)
            {
                try
                {
                    Type dmgTypeEnum = type.GetNestedType("DamageType");
                    // This boxed integer is used if no nested DamageType enum is found.
                    object dmgTypeValue = 1;
                    if (dmgTypeEnum != null && dmgTypeEnum.IsEnum)
                    {
                        // Uses the enum member named Explosion if it exists; otherwise it tries
                        // value 1 as that enum.
                        try { dmgTypeValue = Enum.Parse(dmgTypeEnum, "Explosion"); }
                        catch { dmgTypeValue = Convert.ChangeType(1, dmgTypeEnum); }
                    }
                    generalDmg.Invoke(stickHealth, new object[] { dmg, dmgTypeValue, "torso", null });
                    return;
                }
                catch {}
            }

            var killZone = type.GetMethod("KillZoneEntered");
            // Last fallback, called with no damage amount; its exceptions are swallowed too.
            if (killZone != null) { try { killZone.Invoke(stickHealth, null); } catch {} }
        }

        /// <summary>
        /// Matches on the Il2Cpp type name, so no compile-time reference to the game type is
        /// needed; returns the first match or null.
        /// </summary>
        private Component FindIl2CppComponent(GameObject go, string typeName)
        {
            if (go == null) return null;
            var components = go.GetComponents<Component>();
            if (components == null) return null;
            foreach (var c in components)
            {
                if (c == null) continue;
                // Compares the short type name only, without a namespace.
                if (c.GetIl2CppType().Name == typeName) return c;
            }
            return null;
        }

        private void SpawnExplosionEffect(Vector3 position, float radius)
        {
            GameObject explosion = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // Visual only: the collider is removed so the effect does not block physics.
            UnityEngine.Object.Destroy(explosion.GetComponent<Collider>());
            explosion.name = "FireballExplosion";
            explosion.transform.position = position;
            explosion.transform.localScale = Vector3.one * 0.1f;

            Renderer r = explosion.GetComponent<Renderer>();
            Material mat = new Material(Shader.Find("Standard"));
            mat.EnableKeyword("_EMISSION");
            mat.SetColor("_EmissionColor", new Color(1f, 0.6f, 0.1f) * 8f);
            mat.color = new Color(1f, 0.4f, 0f);
            r.material = mat;

            Light flash = explosion.AddComponent<Light>();
            flash.type = LightType.Point;
            flash.color = new Color(1f, 0.7f, 0.2f);
            flash.intensity = 20f;
            // The light reaches three times the blast radius.
            flash.range = radius * 3f;

            MelonCoroutines.Start(ExplosionAnimation(explosion, flash));
        }

        private System.Collections.IEnumerator ExplosionAnimation(GameObject explosion, Light flash)
        {
            float duration = 0.3f;
            float elapsed = 0;
            Vector3 maxScale = Vector3.one * 2.5f;

            while (elapsed < duration)
            {
                // On the last frame t can go past 1; the Lerp calls clamp it, so the final values
                // are the end values.
                elapsed += Time.deltaTime;
                float t = elapsed / duration;
                explosion.transform.localScale = Vector3.Lerp(Vector3.one * 0.1f, maxScale, t);
                // Squaring t keeps the flash bright early; at t = 0.5 the intensity is still 15.
                flash.intensity = Mathf.Lerp(20f, 0f, t * t);
                Renderer r = explosion.GetComponent<Renderer>();
                if (r != null)
                {
                    Color c = Color.Lerp(new Color(1f, 0.5f, 0f), new Color(0.2f, 0.05f, 0f), t);
                    r.material.SetColor("_EmissionColor", c * Mathf.Lerp(8f, 0f, t));
                }
                yield return null;
            }
            // Removed once the 0.3 s animation finishes.
            UnityEngine.Object.Destroy(explosion);
        }
    }
}
