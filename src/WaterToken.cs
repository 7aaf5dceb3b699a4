using Melvezo;
using UnityEngine;

/// <summary>
/// A thing in the tank, set on the objects of a stage template: a ring or a gold piece that the
/// water carries, or a fixed goal (a pole the rings drop over, a basket), pocket, trap, pinball
/// multiplier or wall. WaterTank moves the moving ones and sends the messages below.
/// </summary>
public class WaterToken : MonoBehaviour
{
    public enum Kind
    {
        Ring,
        Gold,
        Goal,
        Pocket,
        Trap,
        Multiplier,
        Wall,
    }

    public enum EffectType
    {
        None,
        Point,
        Collection,
    }

    #region Messages

    /// <summary> A goal has taken all the rings it needs. </summary>
    public class GoalAchieved : MessageBase
    {
        public WaterToken waterToken;
    }

    /// <summary> A goal has taken one more ring. </summary>
    public class GoalCounterIncreased : MessageBase
    {
        public WaterToken waterToken;
    }

    /// <summary> A moving token left the water; the flags tell how. </summary>
    public class Disappeared : MessageBase
    {
        public WaterToken waterToken;
        /// <summary> Its points go to the player. </summary>
        public bool by_harvester;
        /// <summary> It dropped into a pocket. </summary>
        public bool collide;
        public bool bubbleEffect;
        /// <summary> Its life ran out. </summary>
        public bool killEffect;
        /// <summary> A trap ate it. </summary>
        public bool hungryEffect;
        /// <summary> It was paid back after the stage cleared. </summary>
        public bool refundEffect;
    }

    /// <summary> A pinball ball passed a multiplier; level is the factor (2 or 4). </summary>
    public class Pinball_Multiplied : MessageBase
    {
        public WaterToken waterToken;
        public int level;
    }

    #endregion

    public Kind kind;
    /// <summary> Goal: a pole that rings drop over. </summary>
    public bool isPole;
    /// <summary> Goal: a basket that balls drop into. </summary>
    public bool isBB;
    /// <summary> Wall: a blue wall, lowered by the blue staff. </summary>
    public bool isBlue;
    /// <summary> Goal: rings it takes. </summary>
    public int goalCount = 1;
    /// <summary> Reach of a fixed token and of a moving one. </summary>
    public float radius = 0.5f;
    /// <summary> Gold: points it is worth. </summary>
    public int point;
    public EffectType effect;
    public int collectionID;
    /// <summary> Multiplier: factor a ball's gold is multiplied by. </summary>
    public int multiplier = 2;
    /// <summary> Gold: seconds it lasts in the water, 0 for no end. </summary>
    public float life;

    // Play state.
    public int counter;
    public bool achieved;
    public float remainLife;
    public bool pausing;
    public Vector3 pauseVelocity;
    public Vector3 pauseAngularVelocity;
    public bool originalIsKinematic;

    public Rigidbody rigidbody
    {
        get { return GetComponent<Rigidbody>(); }
    }
}
