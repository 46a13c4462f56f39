/*
 * Keeps an Animator, falling back in Start to one on the same object; Animate does nothing here
 * unless a subclass overrides it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
	/// <summary>
	/// Play effect in canvas
	/// </summary>
	public class UIAnimatorEffect:MonoBehaviour
	{
		public Animator effectAnimator;


		protected void Start ()
		{
			if (!effectAnimator) 
			{
				effectAnimator = GetComponent <Animator> ();
			}
		}

		public virtual void Animate ()
		{
		}
	}
}
