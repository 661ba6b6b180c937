/*
 * Instantiates one prefab picked from ToInstanciates on the first Update after each enable, then
 * disables itself, so re-enabling spawns again.
 */
using UnityEngine;

public class RandomInstanciateEventScript : MonoBehaviour
{
    public GameObject[] ToInstanciates;
    public float ForwardPower;
    public bool UseAsParent;
    public bool UseCurrentPosition = true;
    public bool UseCurrentRotation = true;
    public Vector3 PositionOffset;
    public Vector3 RotationOffset;

    public GameObject CreatedObject;
    private bool MustInstanciate;

    void OnEnable()
    {
        if (ToInstanciates != null && ToInstanciates.Length > 0)
            MustInstanciate = true;
    }

    void Update()
    {
        if (MustInstanciate == false)
            return;
        if (MustInstanciate)
        {
            MustInstanciate = false;
            Transform t = transform;

            // The seed comes from the truncated position: (3.7, 5.2, 1.0) gives 3^5^1 = 7, plus 1
            // is 8, so the same spot gives the same seed.
            SFastRandom R = new SFastRandom(((int)t.position.x ^ (int)t.position.y ^ (int)t.position.z) + 1);
            GameObject ToInstanciate = ToInstanciates[R.randomIntAbs(ToInstanciates.Length)];
            if (ToInstanciate != null)
            {
                CreatedObject = GameObject.Instantiate<GameObject>(ToInstanciate);
                if (UseAsParent)
                    CreatedObject.transform.parent = t;
                // Without UseCurrentPosition the object sits at zero local position, which is the
                // parent's origin when UseAsParent is set and the world origin otherwise.
                if (UseCurrentPosition)
                    CreatedObject.transform.position = t.position + PositionOffset + t.forward * ForwardPower;
                else
                    CreatedObject.transform.localPosition = Vector3.zero;
                if (UseCurrentRotation)
                    CreatedObject.transform.rotation = Quaternion.Euler(t.rotation.eulerAngles + RotationOffset);
                CreatedObject.transform.localScale = new Vector3(1, 1, 1);
            }
        }
        enabled = false;
    }
}
