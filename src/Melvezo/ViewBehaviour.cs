using UnityEngine;

namespace Melvezo
{


/// <summary>
/// Custom MonoBehaviour bound to Model.
/// </summary>
/// <typeparam name="T">Model type template</typeparam>
public class ViewBehaviour<T> : MonoBehaviour where T : class
{
	/// <summary>
	/// Binding a model registers this view with GameSystem; replacing the model unregisters the old
	/// one first.
	/// </summary>
	private T model;
	/// <summary>
	/// View-bound model.
	/// </summary>
	/// <value>Bound Model.</value>
	public T Model
	{
		get { return model; }
		set
		{
			if (model != null)
				GameSystem.UnregisterObject(this, model);

			model = value;

			if (model != null)
				GameSystem.RegisterObject(this, model);
		}
	}

	/// <summary>
	/// Called when destroying an object
	/// </summary>
	protected virtual void OnDestroy()
	{
		// Setting Model to null unregisters the model on destroy; subclasses that override this
		// should call the base.
		Model = null;
	}
}
}
