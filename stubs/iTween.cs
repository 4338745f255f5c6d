// Stand-in for the iTween tween library: a small working replacement. Each tween is a component on
// its target that runs over "time" after "delay", moving ("position" or "x", local with "islocal"),
// scaling ("scale"), punching a rotation, or going "from" "to" while sending "onupdate" to
// "onupdatetarget" with the value; "onstart" goes to "onstarttarget" when it starts. Easing is linear,
// and each tween ends exactly on its target.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeInSine, easeOutCubic, easeOutElastic, easeInOutSine }

    string _type;
    Hashtable _args;
    float _time, _delay, _elapsed;
    bool _started, _local;
    Vector3 _from, _to;

    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
        return hash;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, "move", args); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, "scale", args); }
    public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, "value", args); }
    public static void PunchRotation(GameObject target, Hashtable args) { Launch(target, "punch", args); }

    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>()) Destroy(tween);
    }

    /// <summary>A new tween replaces one of the same kind on the target (for values, the same onupdate).</summary>
    static void Launch(GameObject target, string type, Hashtable args)
    {
        foreach (iTween old in target.GetComponents<iTween>())
            if (old._type == type && (type != "value" || Equals(old._args["onupdate"], args["onupdate"]))) Destroy(old);
        iTween tween = target.AddComponent<iTween>();
        tween._type = type;
        tween._args = args;
        tween._time = Number("time", args, 1f);
        tween._delay = Number("delay", args, 0f);
        tween._local = args["islocal"] is bool local && local;
    }

    static float Number(string key, Hashtable args, float fallback)
    {
        return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : fallback;
    }

    GameObject Target(string key) { return _args[key] as GameObject ?? gameObject; }

    void Update()
    {
        _elapsed += Time.deltaTime;
        if (_elapsed < _delay) return;
        if (!_started)
        {
            _started = true;
            Begin();
        }
        float p = _time <= 0 ? 1f : Math.Min(1f, (_elapsed - _delay) / _time);
        Apply(p);
        if (p >= 1f) Destroy(this);
    }

    void Begin()
    {
        switch (_type)
        {
            case "move":
                _from = _local ? transform.localPosition : transform.position;
                _to = _args.ContainsKey("position") ? (Vector3)_args["position"] : new Vector3(Number("x", _args, _from.x), _from.y, _from.z);
                break;
            case "scale":
                _from = transform.localScale;
                _to = (Vector3)_args["scale"];
                break;
            case "value":
                _from = new Vector3(Number("from", _args, 0f), 0, 0);
                _to = new Vector3(Number("to", _args, 0f), 0, 0);
                break;
            case "punch":
                _from = transform.localEulerAngles;
                _to = new Vector3(Number("x", _args, 0f), Number("y", _args, 0f), Number("z", _args, 0f));
                break;
        }
        if (_args["onstart"] is string method) Target("onstarttarget").SendMessage(method);
    }

    void Apply(float p)
    {
        switch (_type)
        {
            case "move":
                if (_local) transform.localPosition = Vector3.Lerp(_from, _to, p);
                else transform.position = Vector3.Lerp(_from, _to, p);
                break;
            case "scale":
                transform.localScale = Vector3.Lerp(_from, _to, p);
                break;
            case "value":
                if (_args["onupdate"] is string method) Target("onupdatetarget").SendMessage(method, Mathf.Lerp(_from.x, _to.x, p));
                break;
            case "punch":
                transform.localEulerAngles = _from + _to * (float)(Math.Sin(p * Math.PI * 4) * (1 - p));
                break;
        }
    }
}
