using Classes;

namespace GlobalVars.IO
{
	/// <summary>
	/// Globális változókat tárol, ahol nem lehet paramétert átadni.
	/// </summary>
	public static class GlobalResult
	{
		/// <summary>
		/// Starts as a Result built with false, so a read before any assignment never gets null.
		/// </summary>
		private static Result _install_error = new Result(false);

		/// <summary>
		/// Globális válltozóban tárolt telepítési eredmény.
		/// </summary>
		public static Result install_error
		{
			get {
				return _install_error;
				}
			set
			{
				_install_error = value;
			}
		}

		/// <summary>
		/// Globális válltozóban tárolt eltávolítási eredmény.
		/// </summary>
		public static string uninstall_error { get; set; }
		}
}
