/*
 * Gives each class T one shared instance, created on the first Instance or GetInstance call;
 * GetInstance is an alias for Instance.
 */
namespace Common
{
	public class Singleton<T> where T: class ,new()
	{
		protected static T m_Instance = null; 
		public static T Instance { 
			get {
                if (m_Instance == null)
                {
                    m_Instance = new T();
                }
					
				return m_Instance;
			}
		}
		
		public static T GetInstance()
		{
			return Instance;
		}
	}
}
