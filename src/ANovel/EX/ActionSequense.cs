using System;
using System.Collections.Generic;
using LitJson;

namespace ANovel.EX
{
    //TODO(EX): skeleton
    public class ActionSequense
    {
        public ActionSequense()
        {
        }

        public void addAction(EXLayer target, string prop, Type actionType, Dictionary<string, object> param)
        {
        }

        public void delAction(EXLayer target, string prop)
        {
        }

        public void addActions(EXLayer target, Dictionary<string, object> param)
        {
        }

        public void next()
        {
        }

        public bool doAction(EXLayer layer, float timer, bool skip)
        {
            return true;
        }

        public void stopAction(EXLayer layer)
        {
        }

        public string store()
        {
            return JsonMapper.ToJson(new List<string>());
        }

        public void restore(List<string> data)
        {
        }
    }

    public class MoveAction { }
    public class ParabolaMoveAction { }
    public class RandomAction { }
    public class SinAction { }
    public class FallAction { }
    public class TriangleAction { }
    public class SquareAction { }
}
