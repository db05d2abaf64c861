/*
 * Emits pooled circle meshes that fly outward from this object and fade. Start fills a stack with
 * inactive particles and hooks up a VisiblityTrigger. StartAnimation then runs a warm-up and after
 * it pops about one particle every frequency seconds, moving and growing it with DOTween;
 * ReturnParticle shrinks it and pushes it back. tempParticles holds the particles out of the pool,
 * and the visibility handlers start and stop the loop. At level finish, Final shows the leftover
 * particles at their recorded scale and removes this component.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class LightParticles : MonoBehaviour
{
    public bool spiralMode;
    public float spiralSpeed = 5;
    public bool rightSpiralDirection = true;

    public bool useLocalTransformValues;
    public bool finalizeAtLevelFinish = true;
    public bool useConastantParticleRadius;
    public bool useConstantActionRadius;
    public bool isInverseTransformPoint = true;
    [Range(0.01f, 0.5f)]
    public float frequency = 0.05f;
    public int particlesCount = 160;
    public float dynamicRangeOfStartXPosition;
    public float minParticleRadius = 0.005f;
    public float maxParticleRadius = 0.22f;
    public float maxActionRadius = 2.7f;
    public float minActionRadius = 1;
    [Range(0, 1)]
    public float fadeinRadius = 0.08f;
    [Range(0, 1)]
    public float fadeoutRadius = 0.6f;
    public float lifeTime = 2.6f;
    public float sectorAngle = 360;
    public float sectorRotate = 0;
    public Vector2 constantDirection;
    public Material particleMaterial;
    [SerializeField]
    public Ease ease;
    public GameObject visibilityTriggerObject;

    /// <summary>
    /// StartAnimation waits until this stack is non-empty, so particlesCount caps how many
    /// particles are in flight at once.
    /// </summary>
    private Stack<Transform> particles = new Stack<Transform>();
    private List<Transform> tempParticles = new List<Transform>();
    private List<Transform> finalParticles = new List<Transform>();
    private float time;
    private bool isActive;
    private bool isFinal;
    private int animationRun;

    private void OnValidate()
    {
        // Each min/max pair must stay strictly ordered; an equal or inverted pair resets both
        // values to their defaults.
        if (fadeinRadius >= fadeoutRadius)
        {
            fadeinRadius = 0.08f;
            fadeoutRadius = 0.6f;
        }

        if (minParticleRadius >= maxParticleRadius)
        {
            minParticleRadius = 0.005f;
            maxParticleRadius = 0.22f;
        }

        if (minActionRadius >= maxActionRadius)
        {
            maxActionRadius = 2.7f;
            minActionRadius = 1;
        }
    }

    /// <summary>
    /// isFinal is set first so that OnDisable, which runs when Destroy removes this component,
    /// skips StopAllCoroutines, and the visibility handlers stop touching isActive and
    /// finalParticles.
    /// </summary>
    private void Final()
    {
        isFinal = true;
        DOTween.ClearCachedTweens();
        if (tempParticles.Count > 0)
        {
            foreach (var it in tempParticles)
            {
                it.gameObject.SetActive(true);
            }
        }
        if (finalParticles.Count > 0)
        {
            foreach (var it in finalParticles)
            {
                it.gameObject.SetActive(true);
                // The name holds the x scale that ReturnParticle wrote just before shrinking, so
                // the particle reappears at its full size.
                it.localScale = Vector3.one * float.Parse(it.name);
            }
        }
        Destroy(this);
    }

    private void Start()
    {
        // Создаем все частицы
        var prefab = new GameObject("Particle");
        prefab.AddComponent<MeshFilter>().mesh = Character.GetCircleMesh(0.5f, 50);
        prefab.AddComponent<MeshRenderer>().material = particleMaterial ? particleMaterial : new Material(Shader.Find("Negative"));
        prefab.transform.SetParent(transform);
        // This makes particlesCount - 1 clones; the prefab itself is pushed last as the final
        // particle, so it sits on top of the stack.
        for (var i = 1; i < particlesCount; i++)
        {
            var particle = Instantiate(prefab).transform;
            particle.SetParent(transform);
            particle.localPosition = Vector3.zero;
            particle.gameObject.SetActive(false);
            particles.Push(particle);
        }
        prefab.transform.localPosition = Vector3.zero;
        prefab.SetActive(false);
        particles.Push(prefab.transform);

        if (visibilityTriggerObject == null)
        {
            visibilityTriggerObject = gameObject;
        }

        if (finalizeAtLevelFinish)
        {
            Character.Instance.CollectedFinalSymbolEvent += Final;
        }

        // The trigger gets a back reference to this component. The animation starts here only if
        // the trigger object's MeshRenderer is already visible.
        visibilityTriggerObject.AddComponent<VisiblityTrigger>();
        visibilityTriggerObject.GetComponent<VisiblityTrigger>().particles = this;
        if (visibilityTriggerObject.GetComponent<MeshRenderer>() && visibilityTriggerObject.GetComponent<MeshRenderer>().isVisible && !isActive)
        {
            StartCoroutine(StartAnimation());
        }
    }

    /// <summary>
    /// Waits fadeoutRadius of lifeTime from the call and stores the current x scale in the name,
    /// then shrinks the particle over the rest of lifeTime. With 2.6 and 0.6 that is a 1.56 s wait
    /// and a 1.04 s shrink. On completion the particle is deactivated and returned to the pool.
    /// </summary>
    private IEnumerator ReturnParticle(Transform particle)
    {
        yield return new WaitForSeconds(lifeTime * fadeoutRadius);
        particle.name = particle.localScale.x.ToString();
        particle.DOScale(0, lifeTime * (1 - fadeoutRadius)).OnComplete(() =>
        {
            particle.gameObject.SetActive(false);
            lock (particles)
            {
                particles.Push(particle);
                tempParticles.Remove(particle);
            }
            // Only if the effect went inactive in the meantime is the particle kept for Final to
            // show again.
            if (!isActive)
            {
                finalParticles.Add(particle);
            }
        });
        if (!isActive)
        {
            finalParticles.Add(particle);
        }
    }

    /// <summary>
    /// Warm-up variant. particleLifeTime is how far the move tween was jumped ahead, so the wait is
    /// shortened by it and the fade-out starts at the same point in life. forceScaleDown waits a
    /// single frame instead.
    /// </summary>
    private IEnumerator ReturnParticle(Transform particle, float particleLifeTime, bool forceScaleDown = false)
    {
        if (!forceScaleDown)
        {
            yield return new WaitForSeconds(lifeTime * fadeoutRadius - particleLifeTime);
        }
        else
        {
            yield return null;
        }

        particle.name = particle.localScale.x.ToString();
        particle.DOScale(0, lifeTime * (1 - fadeoutRadius)).OnComplete(() =>
        {
            particle.gameObject.SetActive(false);
            lock (particles)
            {
                particles.Push(particle);
                tempParticles.Remove(particle);
            }
            if (!isActive)
            {
                finalParticles.Add(particle);
            }
        });
        if (!isActive)
        {
            finalParticles.Add(particle);
        }
    }

    /// <summary>
    /// Returns every particle still out to the pool and kills its tweens, so a re-enabled object
    /// starts with a full stack.
    /// </summary>
    private void OnDisable()
    {
        if (!isFinal)
        {
            StopAllCoroutines();
        }
        for (int i = 0; i < tempParticles.Count; i++)
        {
            var particle = tempParticles[i];
            particle.gameObject.SetActive(false);
            particle.DOKill();
            particles.Push(particle);
        }
        tempParticles.Clear();
    }

    /// <summary>
    /// Going out of view lets the StartAnimation loop end at its next check; in spiral mode the
    /// particles in flight are also reclaimed at once.
    /// </summary>
    public void OnBecameInvisibleHandler()
    {
        if (!isFinal)
        {
            isActive = false;
            if (spiralMode)
            {
                ReleaseParticles();
            }
        }
    }

    public void OnBecameVisibleHandler()
    {

        if (!isFinal)
        {
            finalParticles.Clear();
            finalParticles = new List<Transform>();
        }
        if (!isActive)
        {
            StartCoroutine(StartAnimation());
        }
    }

    /// <summary>
    /// Stopping all coroutines cancels the pending ReturnParticle runs too. These particles are
    /// hidden by zero scale, not deactivated.
    /// </summary>
    private void ReleaseParticles()
    {
        StopAllCoroutines();
        foreach (var particle in tempParticles)
        {
            particle.DOKill();
            particle.localScale = Vector3.zero;
            particles.Push(particle);
        }
        tempParticles.Clear();
        tempParticles = new List<Transform>();
    }

    private IEnumerator StartAnimation()
    {
        isActive = true;
        // A newer run (seen again before this one noticed it went out of sight) ends this one.
        var run = ++animationRun;
        // Warm-up count is particlesCount / 6 by integer division, so 160 gives 26. These
        // particles skip the frequency wait and are jumped ahead in time, so the effect looks
        // already under way.
        var startParticlesCount = particlesCount / (spiralMode ? 6 : 6);
        bool normalTime = false;
        while (isActive && run == animationRun)
        {
            yield return new WaitUntil(() => { return particles.Count > 0; });

            Transform particle = null;

            lock (particles)
            {
                particle = particles.Pop();
                tempParticles.Add(particle);
            }

            particle.localScale = Vector3.zero;
            // The angle is in degrees from up, turning toward +x: 0 points up and 90 points right.
            var angle = Random.Range(0, sectorAngle) + sectorRotate;
            Vector3 direction;
            if (spiralMode)
            {
                direction = new Vector3(Mathf.Sin(time * spiralSpeed), Mathf.Cos(time * spiralSpeed), 0);
            }
            else if (constantDirection.Equals(Vector2.zero))
            {
                direction = new Vector3(Mathf.Sin(Mathf.Deg2Rad * angle), Mathf.Cos(Mathf.Deg2Rad * angle), 0);
            }
            else
            {
                direction = constantDirection;
            }

            particle.localPosition = Vector3.zero;
            if (dynamicRangeOfStartXPosition != 0)
            {
                particle.localPosition += Vector3.right * Random.Range(-dynamicRangeOfStartXPosition / 2, dynamicRangeOfStartXPosition / 2);
            }

            particle.gameObject.SetActive(true);
            Vector3 destination = Quaternion.Euler(transform.eulerAngles) * transform.InverseTransformPoint(transform.position + direction.normalized * (useConstantActionRadius ? maxActionRadius : Random.Range(minActionRadius, maxActionRadius)));
            
            // A zero constantDirection means radial emission rotated by this object's angles.
            // Otherwise the particle keeps its start x and only its y target comes from the
            // direction.
            if (constantDirection.Equals(Vector2.zero))
            {
                destination = (useLocalTransformValues ? transform.localPosition : transform.position) + direction.normalized * (useConstantActionRadius ? maxActionRadius : Random.Range(minActionRadius, maxActionRadius));
                destination = Quaternion.Euler(useLocalTransformValues ? transform.localEulerAngles : transform.eulerAngles) * (isInverseTransformPoint ? transform.InverseTransformPoint(destination) : destination);
            }
            else
            {
                destination = (useLocalTransformValues ? transform.localPosition : transform.position) + direction.normalized * (useConstantActionRadius ? maxActionRadius : Random.Range(minActionRadius, maxActionRadius));
                destination = isInverseTransformPoint ? transform.InverseTransformPoint(destination) : destination;
                destination.x = particle.localPosition.x;
            }

            var positionTweener = particle.DOLocalMove(destination, lifeTime).SetEase(ease);

            if (normalTime)
            {
                particle.DOScale(Vector3.one * (useConastantParticleRadius ? maxParticleRadius : Random.Range(minParticleRadius, maxParticleRadius)), lifeTime * fadeinRadius);
                yield return new WaitForSeconds(frequency);
                StartCoroutine(ReturnParticle(particle));
            }
            else
            {
                // With particlesCount 160, fadeoutRadius 0.6 and lifeTime 2.6, the first warm-up
                // particle skips 1.56 s, the next 1.5 s, and so on down to 0.06 s. This spreads
                // the 26 particles along the path.
                var averageRadius = fadeoutRadius / (particlesCount / (spiralMode ? 6 : 6));
                var skipTime = lifeTime * (averageRadius * startParticlesCount--);
                positionTweener.Goto(skipTime, true);
                // A particle already past fade-in gets its final scale at once; otherwise its
                // scale tween is jumped to the same time.
                if (skipTime > lifeTime * fadeinRadius)
                {
                    particle.localScale = Vector3.one * (useConastantParticleRadius ? maxParticleRadius : Random.Range(minParticleRadius, maxParticleRadius));
                }
                else
                {
                    particle.DOScale(Vector3.one * (useConastantParticleRadius ? maxParticleRadius : Random.Range(minParticleRadius, maxParticleRadius)), lifeTime * fadeinRadius).Goto(skipTime, true);
                }
                if (startParticlesCount <= 0) normalTime = true;
                // The first warm-up particle skips exactly to the fade-out point, so its return
                // wait is zero and it starts shrinking at once.
                StartCoroutine(ReturnParticle(particle, skipTime));
            }
            time += frequency * (rightSpiralDirection ? 1 : -1);
        }
    }
}
