/*
 * Builds the menu display character under a fixed parent. It clears old clothing and children,
 * creates the selected head and its body, and rigs the head, aim pivot and default weapon. It then
 * moves the character to the UI world layer. It rebuilds each time it is enabled and persists
 * across scene loads.
 */
using System.Collections;
using UnityEngine;

public class SoldierStand : MonoBehaviour
{
    [SerializeField]
    private Transform bodyParent;

    private static SoldierStand _instance;
    public static SoldierStand Instance()
    {
        return _instance;
    }
    void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void OnEnable()
    {
        Repopulate();
    }

    public void Repopulate()
    {
        foreach (Clothing c in bodyParent.GetComponentsInChildren<Clothing>())
        {
            if (c != bodyParent)
            {
                // Clothing is recycled first, before the children that hold it are destroyed
                // below.
                c.Recycle();
            }
        }

        // Delete previous body if it exists
        foreach (Transform t in bodyParent)
        {
            if (t != bodyParent)
            {
                Destroy(t.gameObject);
            }
        }

        Head head = Head.Create(Head.SelectedHeadId());

        // Create new body
        Body body = head.CreateBody();
        body.GetComponentInChildren<Animator>().SetTrigger("Menu");


        // Position in environment
        body.transform.SetParent(bodyParent);
        body.transform.localScale = Vector3.one;
        body.transform.localPosition = Vector3.zero;
        body.transform.localRotation = Quaternion.identity;

        // We need to build our own Weapon and Rig it on.
        body.RigHead(head);
        body.RigAimUpPivot();
       body.RigWeapon(Weapon.CreateFromDescriptor(Weapon.defaultDescriptor));
       StartCoroutine(WaitThenChangeLayer(body));
    }

    private IEnumerator WaitThenChangeLayer(Body body)
    {
        // The layer changes at the end of the frame, after the rigging above has run, and applies
        // to every child of the body.
        yield return new WaitForEndOfFrame();
        Util.SetLayerRecursively(body.gameObject, LayerMask.NameToLayer("UI_World"));
    }


    void Update()
    {

    }
}
