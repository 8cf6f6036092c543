// Stand-in for UnityEngine.Purchasing.ProductCollection (Unity IAP not available here): the store's products by id.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class ProductCollection
	{
		private readonly Dictionary<string, Product> m_byId = new Dictionary<string, Product>();

		internal ProductCollection(IEnumerable<ProductDefinition> definitions)
		{
			foreach (ProductDefinition definition in definitions)
			{
				m_byId[definition.id] = new Product(definition);
			}
		}

		public Product WithID(string id)
		{
			Product product;
			return id != null && m_byId.TryGetValue(id, out product) ? product : null;
		}
	}
}
