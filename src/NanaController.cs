using System.Collections;
using UnityEngine;
using Melvezo;

/// <summary>
/// Nana on the NanaRoot stage: holds her costume model (a NanaModel prefab from Resources named by
/// the costume's resource name) and the pose each scene asks NanaUIController for.
/// </summary>
public class NanaController : MonoBehaviour
{
    public enum Pose
    {
        None,
        Walk,
        Wait,
        Clear,
        Fail,
        Stand,
        Bow,
        Welcome,
        ChangeCostume,
    }

    GameObject nanaObject;
    NanaModel nanaModel;
    float angle = 180f;

    public GameObject animations { get; private set; }
    public string costumeName { get; private set; }
    public Pose pose { get; private set; }

    /// <summary>
    /// Keeps the object of the "NanaAnimationScene" entity, whose clips the costume models play.
    /// </summary>
    public void LoadResources(GameObject animations)
    {
        this.animations = animations;
    }

    /// <summary>
    /// Swaps the costume model. The same name keeps the current model; an unknown name keeps it too
    /// and logs a warning.
    /// </summary>
    public void LoadNana(string name)
    {
        if (name == costumeName && nanaObject != null)
            return;

        GameObject prefab = Resources.Load(name) as GameObject;
        if (prefab == null)
        {
            Debug.LogWarning("NanaController.LoadNana(): no costume model: " + name);
            return;
        }

        if (nanaObject != null)
            Destroy(nanaObject);

        nanaObject = Instantiate(prefab) as GameObject;
        nanaObject.name = name;
        transform.AttachChild(nanaObject.transform, false);
        nanaModel = nanaObject.GetComponent<NanaModel>();
        costumeName = name;
        SetAngle(angle);
    }

    /// <summary>
    /// Turns the model around the vertical axis; 180 faces the camera.
    /// </summary>
    public void SetAngle(float angle)
    {
        this.angle = angle;
        if (nanaObject != null)
            nanaObject.transform.localRotation = Quaternion.Euler(0f, angle, 0f);
    }

    /// <summary>
    /// Walks in while the backdrop fades in (time seconds), then waits; at a major city she arrives
    /// smiling.
    /// </summary>
    public void WalkInAndWait(float time, bool majorCity)
    {
        StopAllCoroutines();
        Play(Pose.Walk, majorCity ? NanaModel.FaceType.Smile : NanaModel.FaceType.Default);
        StartCoroutine(WaitAfter(time));
    }

    public void Wait() { StopAllCoroutines(); Play(Pose.Wait, NanaModel.FaceType.Default); }

    public void Clear() { StopAllCoroutines(); Play(Pose.Clear, NanaModel.FaceType.Smile); }

    public void Fail() { StopAllCoroutines(); Play(Pose.Fail, NanaModel.FaceType.Default); }

    public void Stand() { StopAllCoroutines(); Play(Pose.Stand, NanaModel.FaceType.Default); }

    public void Bow() { StopAllCoroutines(); Play(Pose.Bow, NanaModel.FaceType.Smile); }

    public void Welcome() { StopAllCoroutines(); Play(Pose.Welcome, NanaModel.FaceType.Smile); }

    /// <summary>
    /// Shows the new costume: turned to the front in the collection, smiling in the reward popup.
    /// </summary>
    public void ChangeCostume(bool fromCollection)
    {
        StopAllCoroutines();
        if (fromCollection)
            SetAngle(180f);
        Play(Pose.ChangeCostume, fromCollection ? NanaModel.FaceType.Default : NanaModel.FaceType.Smile);
    }

    IEnumerator WaitAfter(float time)
    {
        yield return new WaitForSeconds(time);
        Play(Pose.Wait, NanaModel.FaceType.Default);
    }

    void Play(Pose newPose, NanaModel.FaceType face)
    {
        pose = newPose;
        if (nanaModel != null)
            nanaModel.SetFace(face);
    }
}
