using UnityEngine;

[System.Serializable]
public abstract class RuleProcess:ScriptableObject{//class defining the actual process/task to do when a rule is applied
  //generates objects upon rule application
  public abstract RuleProcessResult generateObjects(ref RuleItem item,ref PatternResult pattern_result);
  public abstract void removeGeneratedObjects(RuleProcessResult result);//remove all objects, allocated by the processor
  
}
