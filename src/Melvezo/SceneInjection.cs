using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Marks a field that GameSystem fills with the registered module of the field's type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class InjectionAttribute : Attribute
    {
        public bool IsRequired { get; private set; }

        public InjectionAttribute() : this(true) {}

        public InjectionAttribute(bool isRequired)
        {
            IsRequired = isRequired;
        }
    }

    /// <summary>
    /// Marks a field that is filled with the scene object at a path, or with the component of the
    /// field's type on it. The path is given whole ("UIRoot/X_Panel/Child") or in parts
    /// ("UIRoot", "X_Panel", "Child"); a part that is no direct child is looked for among all
    /// descendants by name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SceneInjectionAttribute : Attribute
    {
        public string[] Path { get; private set; }

        public SceneInjectionAttribute(params string[] path)
        {
            var parts = new List<string>();
            foreach (var p in path)
                parts.AddRange(p.Split('/'));
            Path = parts.ToArray();
        }
    }

    /// <summary>
    /// Fills [SceneInjection] and [Injection] fields of modules and plain objects.
    /// </summary>
    public static class SceneInjector
    {
        const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (; type != null && type != typeof(object); type = type.BaseType)
                foreach (var field in type.GetFields(FieldFlags))
                    yield return field;
        }

        /// <summary>
        /// Resolves each [SceneInjection] field against the objects loaded now.
        /// </summary>
        public static void Inject(object target)
        {
            foreach (var field in Fields(target.GetType()))
            {
                var attr = field.GetAttribute<SceneInjectionAttribute>(false);
                if (attr == null)
                    continue;
                var go = GameObjectEx.Find(attr.Path);
                if (go == null)
                {
                    Debug.LogWarning("SceneInjector.Inject(): Not Found: " + string.Join("/", attr.Path) + " for " + target.GetType().Name + "." + field.Name);
                    continue;
                }
                object value = go;
                if (field.FieldType == typeof(Transform))
                    value = go.transform;
                else if (field.FieldType != typeof(GameObject))
                    value = go.GetComponent(field.FieldType);
                if (value != null)
                    field.SetValue(target, value);
            }
        }

        /// <summary>
        /// Fills the new module's [Injection] fields from the registered modules, and the registered
        /// modules' still empty [Injection] fields that the new module fits.
        /// </summary>
        public static void InjectModule(IModule module, List<ModuleManager.ModuleInfo> registered)
        {
            foreach (var info in registered)
            {
                if (info.removeCheck)
                    continue;
                Fill(module, info.module);
                Fill(info.module, module);
            }
        }

        static void Fill(object target, IModule candidate)
        {
            foreach (var field in Fields(target.GetType()))
            {
                if (field.GetAttribute<InjectionAttribute>(false) != null && field.FieldType.IsInstanceOfType(candidate) && field.GetValue(target) == null)
                    field.SetValue(target, candidate);
            }
        }
    }
}
