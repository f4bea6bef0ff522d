/*
 * Reads and writes a property on an object, found through reflection, by way of a delegate object.
 * PropertyDelegate<T> turns a PropertyInfo's accessors into typed delegates bound to a target.
 * UnityPropertyDelegate stores a component or ScriptableObject and a property name in serialized
 * fields, and rebuilds the PropertyInfo after deserialization. It offers untyped access with type
 * conversion, and its generic subclass feeds the same target and property into an internal
 * PropertyDelegate<T> for typed access. ResourceReference loads an asset by its Resources path.
 */
namespace UEAT {
  using System.Reflection;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq.Expressions;
  using Yarn;
  using Yarn.Unity;
  using UnityEngine;
  using Utility;
  using static Utility.DebugUtility;
  using System.Globalization;

  /// <summary>
  /// For instance properties the target must be set before PropInfo, because PropInfo binds against
  /// the current target. It throws InvalidPropertyException when that target is null or of an
  /// unrelated type.
  /// </summary>
  [Serializable]
  public class PropertyDelegate<T> : IPropertyDelegate<T> {

    object m_targetObject;
    PropertyInfo m_propInfo;
    Func<T> m_getMethod;
    Action<T> m_setMethod;

    public PropertyInfo PropInfo {
      get { return m_propInfo; }
      set {
        if(value != null) {
          // CreateDelegate needs T to match the property type: a float property in a
          // PropertyDelegate<int> throws ArgumentException here.
          var getMethodInfo = value.GetGetMethod();
          if(getMethodInfo != null) {
            var targetObject = GetAndValidateTargetObject(getMethodInfo);
            m_getMethod = (Func<T>)Delegate.CreateDelegate(typeof(Func<T>), targetObject, getMethodInfo);
          }
          else {
            m_getMethod = null;
          }

          var setMethodInfo = value.GetSetMethod();
          if(setMethodInfo != null) {
            var targetObject = GetAndValidateTargetObject(setMethodInfo);
            m_setMethod = (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), targetObject, setMethodInfo);
          }
          else {
            m_setMethod = null;
          }
        }
        else {
          m_getMethod = null;
          m_setMethod = null;
        }
        m_propInfo = value;
      }
    }

    public object TargetObject {
      get { return m_targetObject; }
      set {
        m_targetObject = value;
        // Rebinds the delegates already created to the new target through their MethodInfo; before
        // PropInfo is set, the target is only stored.
        if(m_getMethod != null) {
          m_getMethod = (Func<T>)Delegate.CreateDelegate(typeof(Func<T>), m_targetObject, m_getMethod.Method);
        }
        if(m_setMethod != null) {
          m_setMethod = (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), m_targetObject, m_setMethod.Method);
        }
      }
    }

    public bool CanGet {
      get {
        if(PropInfo == null)
          return false;

        return PropInfo.CanRead;
      }
    }

    public bool CanSet {
      get {
        if(PropInfo == null)
          return false;

        return PropInfo.CanWrite;
      }
    }

    public bool CanGetSet {
      get {
        return CanGet & CanSet;
      }
    }


    /// <summary>
    /// Valid when the property has a getter or, lacking one, a setter, and that accessor is static
    /// or a live target is set.
    /// </summary>
    public bool IsValid {
      get {
        var accessor = PropInfo.GetGetMethod();
        //Also we may not have a getter, but a setter.
        if(accessor == null) {
          //get our internal setter
          accessor = PropInfo.GetSetMethod();
          //Ultimately only cares if both our getter / setter aren't null. 
          if(accessor == null) {
            return false;
          }
        }
        if(!accessor.IsStatic) {
          // Equals(null) also catches destroyed Unity objects, whose overridden equality reports
          // them as null while the reference is still set.
          if(TargetObject == null || TargetObject.Equals(null)) {
            return false;
          }
        }

        return true; //true if getter is static or not null
      }
    }

    public PropertyDelegate() { }

    public PropertyDelegate(object targetObj, PropertyInfo info) {
      m_targetObject = targetObj;
      PropInfo = info;
    }

    /// <summary>
    /// Accepts only a lambda whose body is a property access, such as t =&gt; t.position; a field
    /// access or a method call throws ArgumentException.
    /// </summary>
    public static PropertyDelegate<T> FromExpression<TObject>(TObject instance, Expression<Func<TObject, T>> propAccessExpression) {
      var propExpression = propAccessExpression.Body as MemberExpression;
      if(propExpression == null) {
        throw new ArgumentException("Lambda must be a simple property access", "propAccessExpression");
      }

      var propInfo = propExpression.Member as PropertyInfo;
      if(propInfo == null) {
        throw new ArgumentException("Lambda must be a simple property access", "propAccessExpression");
      }

      return new PropertyDelegate<T>(instance, propInfo);
    }

    private object GetAndValidateTargetObject(MethodInfo info) {
      if(!info.IsStatic) {
        if(m_targetObject == null || m_targetObject.Equals(null)) {
          //Don't assign a new target object, just throw an error.
          throw new InvalidPropertyException("Attemped to assign a property functuon with a null object.");
        }

        // The declaring type may be the target's own type or a type it derives from, so an
        // inherited property binds on a subclass instance.
        if(info.DeclaringType != m_targetObject.GetType() && !m_targetObject.GetType().IsDerivedFrom(info.DeclaringType, true)) {
          throw new InvalidPropertyException("Property " + info.Name + " is not a member of type " + m_targetObject.GetType());
        }
      }
      else if (info.IsStatic && m_targetObject != null) {
        // Static accessors bind with no target, so any stored target is dropped.
        m_targetObject = null;
      }

      return m_targetObject;
    }

    public T GetValue() {
      if(m_getMethod == null) {
        throw new InvalidPropertyException("Attemped to get non-gettable property.");
      }
      return m_getMethod();
    }

    public void SetValue(T setVal) {
      if(m_setMethod == null) {
        throw new InvalidPropertyException("Attemped to set non-settable property.");
      }
      m_setMethod(setVal);
    }
  }

  /// <summary>
  /// The path setter loads at once, while the Resource getter reloads whenever the cached object is
  /// empty or destroyed.
  /// </summary>
  [Serializable]
  public struct ResourceReference {
    /// <summary>
    /// Keeps the default UnityEngine.Object unless it is given a type that derives from it; a null
    /// or non-Unity type is ignored.
    /// </summary>
    public class TypeAttribute : PropertyAttribute {
      public System.Type resourceType = typeof(UnityEngine.Object);
      public TypeAttribute(System.Type resourceType) {
        if((resourceType != null) && resourceType.IsSubclassOf(typeof(UnityEngine.Object))) {
          this.resourceType = resourceType;
        }
      }
    }

    [SerializeField]
    private UnityEngine.Object _resource;
    public UnityEngine.Object Resource {
      get {
        // Resources.Load returns null for a missing path, so every access tries the load again
        // until one succeeds.
        if(!_resource) {
          _resource = Resources.Load(ResourcePath);
        }

        return _resource;
      }
    }

    [SerializeField]
    private string _resourcePath;
    public string ResourcePath {
      get {
        return _resourcePath;
      }
      set {
        _resourcePath = value;
        _resource = Resources.Load(_resourcePath);
      }
    }

    public T GetResource<T>() where T : UnityEngine.Object {
      return Resource as T;
    }
  }

  static class ResourceReferenceExtensions {
    /// <summary>
    /// The output keeps the input's length and order; entries that fail to load or are not a T
    /// become null.
    /// </summary>
    public static T[] ToObjectArray<T>(this ResourceReference[] me) where T : UnityEngine.Object{
      T[] returnVal = new T[me.Length];
      for(int i = 0; i < returnVal.Length; i++) {
        returnVal[i] = me[i].GetResource<T>();
      }
      return returnVal;
    }


    public static T[] ToObjectArray<T>(this IList<ResourceReference> me) where T : UnityEngine.Object {
      T[] returnVal = new T[me.Count];
      for(int i = 0; i < returnVal.Length; i++) {
        returnVal[i] = me[i].GetResource<T>();
      }
      return returnVal;
    }
  }

  [System.Serializable]
  public class UnityPropertyDelegate : ISerializationCallbackReceiver, IPropertyDelegate<object> {

    [SerializeField]
    protected UnityEngine.Object m_targetUnityObject;
    [SerializeField]
    protected UnityEngine.Component m_targetComponent;

    [SerializeField]
    protected bool m_isObjectNull = true;
    [SerializeField]
    protected bool m_isComponentNull = true;
    [SerializeField]
    protected string m_propertyName = "";

    protected PropertyInfo m_propInfo;

    protected UnityPropertyDelegate() { }

    #region GETPROPERTIES
    public System.Type PropertyType {
      get {
        return m_propInfo?.PropertyType;
      }
    }

    public UnityEngine.Object TargetUnityObject {
      get {
        return m_targetUnityObject;
      }
    }

    public Component TargetComponent {
      get {
        return m_targetComponent;
      }
    }

    public string PropertyName {
      get {
        return m_propertyName;
      }
    }
    #endregion

    /// <summary>
    /// Reads from the component when it is flagged, otherwise from the object, and returns null
    /// when neither is flagged.
    /// </summary>
    protected virtual object GetValueDynamic() {
      if(!m_isComponentNull) {
        return m_propInfo.GetValue(m_targetComponent, null);
      }

      if(!m_isObjectNull) {
        return m_propInfo.GetValue(m_targetUnityObject, null);
      }
      
      return null;
    }

    public bool IsValid {
      get {
        return m_propInfo != null;
      }
    }

    public bool CanGet {
      get {
        return IsValid && m_propInfo.CanRead;
      }
    }

    public bool CanSet {
      get {
        return IsValid && m_propInfo.CanWrite;
      }
    }

    public bool CanGetSet {
      get {
        return IsValid && m_propInfo.CanRead && m_propInfo.CanWrite;
      }
    }

    public virtual void OnAfterDeserialize() {
      GetPropInfo();
    }

    /// <summary>
    /// Looks the name up on the target's runtime type, so properties of derived classes are found.
    /// GetProperty(string) sees only public properties and throws AmbiguousMatchException when
    /// several share the name.
    /// </summary>
    void GetPropInfo() {
      if(!m_isComponentNull) {
        m_propInfo = m_targetComponent?.GetType().GetProperty(m_propertyName);
      }
      else if(!m_isObjectNull) {
        m_propInfo = m_targetUnityObject?.GetType().GetProperty(m_propertyName);
      }
      else {
        m_propInfo = null;
      }
    }

    public virtual void OnBeforeSerialize() {

    }

    protected virtual void SetValueDynamic(object setVal) {
      if(!m_isComponentNull) {
        m_propInfo.SetValue(m_targetComponent, setVal, null);
        return;
      }

      if(!m_isObjectNull) {
        m_propInfo.SetValue(m_targetUnityObject, setVal, null);
        return;
      }

      // Unlike GetValueDynamic, which returns null, this throws when no target is flagged.
      throw new System.Exception("Property Delegate is not set.");
    }

    public object GetValue() {
      return GetValueDynamic();
    }

    public object GetValueConverted() {
      return ConvertValueToType(GetValueDynamic(), this);
    }

    public void SetValue(object setVal) {
      SetValueDynamic(setVal);
    }

    public void SetValueConverted(object setVal) {
      SetValueDynamic(ConvertValueToType(setVal, this)); 
    }

    public static UnityPropertyDelegate<T> FromExpression<TObject, T>(TObject instance, Expression<Func<TObject, T>> propAccessExpression) where TObject : UnityEngine.Object {
      return UnityPropertyDelegate<T>.FromExpression(instance, propAccessExpression);
    }

    /// <summary>
    /// Checks in order: a string target takes ToString and keeps null; an equal type passes
    /// through; strings parse with the invariant culture into float, int or bool, so "1.5" becomes
    /// 1.5f under any locale. Whatever else remains goes to Convert.ChangeType, which turns int 3
    /// into float 3f and throws InvalidCastException for values that are not IConvertible.
    /// </summary>
    public static object ConvertValueToType(object obj, UnityPropertyDelegate objToConvertTo) {
      var targetType = objToConvertTo.PropertyType;

      if(targetType == typeof(string)) {
        return obj?.ToString();
      }

      // Outside the string-target case obj must be non-null, since its type is read here.
      var objType = obj.GetType();
      if(objType == targetType) {
        return obj;
      }
      //Try Converting a string version
      if(objType == typeof(string)) {
        if(targetType == typeof(float)) {
          return float.Parse((string)obj, NumberStyles.Float, CultureInfo.InvariantCulture);
        } 
        else if(targetType == typeof(int)) {
          return int.Parse((string)obj, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
        else if(targetType == typeof(bool)) {
          return bool.Parse((string)obj);
        }
      }
      else if(targetType.IsDerivedFrom(typeof(UnityPropertyDelegate), true)) {
        return ConvertValueToType(obj, objToConvertTo.GetValue() as UnityPropertyDelegate);
      }

      //We have a valid conversion value.
      return Convert.ChangeType(obj, targetType);
    }
  }

  /// <summary>
  /// Mirrors the base's target and PropertyInfo into an internal PropertyDelegate&lt;T&gt;, which
  /// is not serialized and is rebuilt in OnAfterDeserialize. The untyped base calls are routed
  /// through it.
  /// </summary>
  [System.Serializable]
  public class UnityPropertyDelegate<T> : UnityPropertyDelegate, IPropertyDelegate<T> {
    [SerializeField]
    string m_propertyTypeName;

    PropertyDelegate<T> m_internalProperty = new PropertyDelegate<T>();

    public T Value {
      get {
        return GetValue();
      }
      set {
        SetValue(value);
      }
    }

    public UnityEngine.Object TargetObject {
      get {
        if(!m_isComponentNull)
          return m_targetComponent;
        return m_targetUnityObject;
      }
      // A component stores itself and its GameObject, and a ScriptableObject stores only the
      // object. Any other value, including a GameObject or null, clears both targets and both
      // flags, while the internal delegate still receives the value.
      set {
        m_internalProperty.TargetObject = value;
        //We could spec out the internal one here at a later date 
        var c = value as UnityEngine.Component;
        if(c) {
          m_targetUnityObject = c.gameObject;
          m_targetComponent = c;
          m_isComponentNull = false;
          m_isObjectNull = false;
        }
        else if(value is ScriptableObject) {
          m_targetUnityObject = value;
          m_targetComponent = null;
          m_isComponentNull = true;
          m_isObjectNull = false;
        }
        else {
          m_isComponentNull = true;
          m_isObjectNull = true;
          m_targetComponent = null;
          m_targetUnityObject = null;
        }
      }
    }

    public PropertyInfo PropInfo {
      get {
        return m_internalProperty.PropInfo;
      }
      set {
        //Have to spec this out, incase something changes the propInfo externally (deserialization)
        m_propInfo = value;
        m_internalProperty.PropInfo = value;
        if(value != null) {
          // The name is what gets serialized; OnAfterDeserialize finds the property again through
          // it.
          m_propertyName = value.Name;
        }
        else {
          m_propertyName = "";
        }
      }
    }

    protected UnityPropertyDelegate() {
      if(m_propertyTypeName == null) {
        m_propertyTypeName = typeof(T).AssemblyQualifiedName;
      }
    }

    public UnityPropertyDelegate(ScriptableObject targetObj, PropertyInfo propInfo) {
      // The target is assigned before PropInfo so the internal delegate binds instance accessors
      // against it.
      TargetObject = targetObj;
      m_isObjectNull = false;
      PropInfo = propInfo;
    }

    public UnityPropertyDelegate(Component targetObj, PropertyInfo propInfo) {
      TargetObject = targetObj;
      m_isObjectNull = false;
      m_isComponentNull = false;
      PropInfo = propInfo;
    }

    #region SERIALIZATION
    public override void OnAfterDeserialize() {
      base.OnAfterDeserialize();

      // The target goes to the internal delegate before PropInfo, as PropertyDelegate<T> requires.
      // With neither flag set it stays unbound, and the typed GetValue throws.
      if(!m_isComponentNull) {
        //Targetobj implicitly converts us here cause nicknames are funny 
        m_internalProperty.TargetObject = m_targetComponent;
        m_internalProperty.PropInfo = m_propInfo;
      }
      else if(!m_isObjectNull) {
        m_internalProperty.TargetObject = m_targetUnityObject;
        m_internalProperty.PropInfo = m_propInfo;
      }

      m_propertyTypeName = typeof(T).AssemblyQualifiedName;
    }

    public override void OnBeforeSerialize() {
      base.OnBeforeSerialize();
    }
    #endregion

    public virtual T GetValue() {
      return m_internalProperty.GetValue();
    }

    public virtual void SetValue(T setVal) {
      m_internalProperty.SetValue(setVal);
    }

    /// <summary>
    /// With onlySetIfSettable true, a property without a setter is skipped silently. A one-argument
    /// call resolves to the overload above, because C# prefers the candidate that needs no default
    /// arguments.
    /// </summary>
    public virtual void SetValue(T setVal, bool onlySetIfSettable = false) {
      if(onlySetIfSettable && !CanSet)
        return;
      SetValue(setVal);
    }

    /// <summary>
    /// Walks the BaseType chain, so it matches T1 itself or a class ancestor but never an
    /// interface.
    /// </summary>
    static bool IsDerivedFrom<T1>(Type type) {
      Type desType = typeof(T1);
      Type curType = type;
      while(curType != null) {
        if(curType == desType) {
          return true;
        }
        curType = curType.BaseType;
      }
      return false;
    }

    public static new UnityPropertyDelegate<T> FromExpression<TObject>(TObject instance, Expression<Func<TObject, T>> propAccessExpression) where TObject : UnityEngine.Object {
      var propExpression = propAccessExpression.Body as MemberExpression;
      if(propExpression == null) {
        throw new ArgumentException("Lambda must be a simple property access", "propAccessExpression");
      }

      var propInfo = propExpression.Member as PropertyInfo;
      if(propInfo == null) {
        throw new ArgumentException("Lambda must be a simple property access", "propAccessExpression");
      }

      // ScriptableObject is tried before Component; any other Unity object, such as a GameObject,
      // throws.
      UnityEngine.ScriptableObject scriptableObject = instance as ScriptableObject;
      if(scriptableObject) {
        return new UnityPropertyDelegate<T>(scriptableObject, propInfo);
      }

      UnityEngine.Component component = instance as Component;
      if(component) {
        return new UnityPropertyDelegate<T>(component, propInfo);
      }

      throw new Exception("A Unity Property Delegate must be on either a Component or ScriptableObject.");
    }

    protected override object GetValueDynamic() {
      return GetValue();
    }

    /// <summary>
    /// The cast needs the exact type, so a boxed int sent to a FloatPropertyDelegate throws
    /// InvalidCastException; SetValueConverted converts the value first.
    /// </summary>
    protected override void SetValueDynamic(object setVal) {
      SetValue((T)setVal);
    }
  }

  #region SERIALIZABLE PROPERTY DELEGATES
  /// <summary>
  /// Closed types, so fields can be declared non-generically, as CycleColorOnEvent does with
  /// ColorPropertyDelegate.
  /// </summary>
  [Serializable]
  public class ColorPropertyDelegate : UnityPropertyDelegate<Color> { }
  [Serializable]
  public class IntPropertyDelegate : UnityPropertyDelegate<int> { }
  [Serializable]
  public class FloatPropertyDelegate : UnityPropertyDelegate<float> { }
  [Serializable]
  public class BoolPropertyDelegate : UnityPropertyDelegate<bool> { }
  [Serializable]
  public class StringPropertyDelegate : UnityPropertyDelegate<string> { }
  [Serializable]
  public class Vector2PropertyDelegate : UnityPropertyDelegate<Vector2> { }
  [Serializable]
  public class Vector3PropertyDelegate : UnityPropertyDelegate<Vector3> { }
  [Serializable]
  public class Vector4PropertyDelegate : UnityPropertyDelegate<Vector4> { }
  [Serializable]
  public class ObjectPropertyDelegate : UnityPropertyDelegate<UnityEngine.Object> { }
  [Serializable]
  public class SpritePropertyDelegate : UnityPropertyDelegate<UnityEngine.Sprite> { }
  #endregion

  /// <summary>
  /// Stores an inclusive flag and a list of types. Because params follows the optional flag, types
  /// can be passed only after an explicit flag, as in PropertyDelegateFilter(false,
  /// typeof(Sprite)).
  /// </summary>
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
  public class PropertyDelegateFilter : PropertyAttribute {
    public PropertyDelegateFilter(bool inclusive = true, params Type[] types) {
      Inclusive = inclusive;
      ListedTypes = types;
    }
    public bool Inclusive;
    public Type[] ListedTypes { get; private set; }
  }
}
