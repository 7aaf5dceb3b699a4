using System;

public class TraceCounter
{
    // 기본적으로 1초당 증가
    private const float countSpeed = 0.5f;

    /// <summary>
    /// from is the current value, to is the target, and delta is the full distance captured when
    /// the target was set.
    /// </summary>
    float from;
    float to;
    float delta;

    /// <summary>
    /// Seconds the whole count takes. With the default 0.5, going from 0 to 100 adds 200 per
    /// second.
    /// </summary>
    float countSpeedDivider;

    public TraceCounter()
    {
        Init( 0, 0 );
    }

    //계산 완료 상태?
    public bool IsFinished
    {
        get { return from == to; }
    }

    // 계산 진행중 현재 값
    public int Current
    {
        get { return (int)from; }
    }
    public int currentCount
    {
        set { from = value; }
    }
    public int TargetCount
    {
        get { return (int)to; }
        set
        {
            to = value;
            // Measure from the current value, so set currentCount before TargetCount.
            delta = value - from;
        }
    }

    public void Init( int a_current, int a_aim, float a_countSpeed = countSpeed )
    {
        this.from = a_current;
        this.to = a_aim;
        this.delta = 0;
        this.countSpeedDivider = a_countSpeed;
    }

    // 가야하는 방향에 따라서 from을 to + 또는 - 시킨다.
    public int Update( float passingTime )
    {
        if (IsFinished)
            return Current;


        float value = delta * (passingTime / countSpeedDivider);

        from = from + value;
        // 처음에는 0이상인 것이 고려되어 있지 않았으나
        // 방어로직 추가
        from = System.Math.Min(
            from,
            to);
        return Current;
    }
}
