/*
 * Holds a photo file name linked to a product by ProductId, with the product mapped as a
 * many-to-one relation.
 */
using SQLiteNetExtensions.Attributes;

namespace SelmeTia.Models.UserDB
{
	public class ProductPhoto : Base<ProductPhoto>
	{
		public ProductPhoto ()
		{
		}
        public ProductPhoto(string fileName)
        {
            FileName = fileName;
        }

		public string ProductId {
			get;
			set;
		}

		[ManyToOne]
		public UserProduct Product {
			get;
			set;
		}

		public string FileName {
			get;
			set;
		}

	}
}
