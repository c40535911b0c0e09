/*
 * Maps string keys to IMars values in a chained hash table. Each bucket holds a singly linked list
 * of nodes, and each node caches the hash that InLine.GetHashValue produced for its key. The
 * bucket index is that hash modulo the bucket count. Add grows the table whenever the entry count
 * reaches the bucket count, so there is never more than one entry per bucket on average. Add does
 * not look for an existing key, so Assign is the insert-or-update path.
 */
using System.Text;

public class MarsTable : IMarsTable
{
	private var_node_t[] m_pBuckets;
	private uint m_nSize;
	private uint m_nCount;

	/// <summary>
	/// A size of 0 leaves m_pBuckets null. FindNode and Remove check for this, and the first Add
	/// expands the table to 1 bucket (0 * 2 + 1).
	/// </summary>
	public MarsTable(uint size = 0u)
	{
		this.m_nSize = size;
		this.m_nCount = 0u;
		if (size != 0u)
		{
			this.m_pBuckets = new var_node_t[size];
			for (int i = 0; i < this.m_pBuckets.Length; i++)
			{
				this.m_pBuckets[i] = null;
			}
		}
		else
		{
			this.m_pBuckets = null;
		}
	}

	/// <summary>
	/// Rebuilds the table with the same bucket count by re-adding each node. The new table holds
	/// the same IMars references as the source. Add never lets the count exceed the size, so the
	/// copy never expands while it is being built.
	/// </summary>
	public MarsTable(MarsTable src)
	{
		uint nSize = src.m_nSize;
		this.m_nCount = 0u;
		this.m_nSize = nSize;
		if (nSize != 0u)
		{
			this.m_pBuckets = new var_node_t[nSize];
			for (uint i = 0u; i < nSize; i += 1u)
			{
				for (var_node_t node = src.m_pBuckets[i]; node != null; node = node.pNext)
				{
					this.Add(node.sKey, node.Value);
				}
			}
		}
		else
		{
			this.m_pBuckets = null;
		}
	}

	public override uint GetCount()
	{
		return this.m_nCount;
	}

	/// <summary>
	/// Clears result and appends each key as UTF-8 bytes in bucket order, not insertion order, then
	/// returns result's own count.
	/// </summary>
	public override uint GetKeyList(IMarsList result)
	{
		result.Clear();
		for (uint i = 0u; i < this.m_nSize; i += 1u)
		{
			for (var_node_t node = this.m_pBuckets[i]; node != null; node = node.pNext)
			{
				result.IncUtf8Bytes(Encoding.UTF8.GetBytes(node.sKey));
			}
		}
		return result.GetCount();
	}

	public override IMars GetValue(string key)
	{
		var_node_t node = this.FindNode(key);
		if (node == null)
		{
			return null;
		}
		return node.Value;
	}

	public override bool Exist(string key)
	{
		return this.FindNode(key) != null;
	}

	/// <summary>
	/// A duplicate key gets a second node at the head of its chain. FindNode and Remove then reach
	/// the newest node first, and the older node stays hidden until the newer one is removed.
	/// </summary>
	public override IMars Add(string key, IMars value)
	{
		// Expanding when the count equals the size also covers the empty table, so GetBucket never
		// divides by zero.
		if (this.m_nCount == this.m_nSize)
		{
			this.Expand();
		}
		uint hashValue = InLine.GetHashValue(key);
		uint bucket = this.GetBucket(hashValue);
		var_node_t node = this.NewNode(key, value);
		// The new node is pushed onto the head of its bucket's chain.
		node.pNext = this.m_pBuckets[bucket];
		node.nHash = hashValue;
		this.m_pBuckets[bucket] = node;
		this.m_nCount += 1u;
		return node.Value;
	}

	/// <summary>
	/// Only the first match in the chain is removed, which is the most recently added node with
	/// that key.
	/// </summary>
	public override bool Remove(string key)
	{
		if (this.m_nSize == 0u)
		{
			return false;
		}
		uint hashValue = InLine.GetHashValue(key);
		uint bucket = this.GetBucket(hashValue);
		for (var_node_t node = this.m_pBuckets[bucket]; node != null; node = node.pNext)
		{
			// The cached hash is compared before the key string, so most non-matching nodes are
			// skipped without a string comparison.
			if (node.nHash == hashValue && node.sKey == key)
			{
				this.EraseNode(bucket, node);
				this.DeleteNode(node);
				this.m_nCount -= 1u;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Only the chains are dropped. The bucket array and m_nSize are kept, so the table does not
	/// shrink.
	/// </summary>
	public override void Clear()
	{
		for (uint i = 0u; i < this.m_nSize; i += 1u)
		{
			var_node_t node = this.m_pBuckets[i];
			while (node != null)
			{
				var_node_t pNext = node.pNext;
				this.DeleteNode(node);
				node = pNext;
			}
			this.m_pBuckets[i] = null;
		}
		this.m_nCount = 0u;
	}

	/// <summary>
	/// For an existing key, the stored IMars object is changed in place through its own Assign
	/// rather than being replaced. Anyone holding that object sees the new value.
	/// </summary>
	public override void Assign(string key, IMars value)
	{
		var_node_t node = this.FindNode(key);
		if (node == null)
		{
			this.Add(key, value);
		}
		else
		{
			node.Value.Assign(value);
		}
	}

	/// <summary>
	/// m_nSize must not be 0 here. Add expands first, and the other callers return early on an
	/// empty table.
	/// </summary>
	private uint GetBucket(uint hash)
	{
		return hash % this.m_nSize;
	}

	private var_node_t NewNode(string key, IMars value)
	{
		return new var_node_t
		{
			sKey = key,
			Value = value
		};
	}

	private void DeleteNode(var_node_t p)
	{
	}

	/// <summary>
	/// Unlinks p from the chain in the given bucket. If p is the head, the bucket now points to p's
	/// successor; otherwise the predecessor is relinked around p. If p is not in the chain, nothing
	/// changes.
	/// </summary>
	private void EraseNode(uint bucket, var_node_t p)
	{
		var_node_t node = this.m_pBuckets[bucket];
		if (node == p)
		{
			this.m_pBuckets[bucket] = p.pNext;
		}
		else
		{
			while (node != null)
			{
				if (node.pNext == p)
				{
					node.pNext = p.pNext;
					break;
				}
				node = node.pNext;
			}
		}
	}

	private var_node_t FindNode(string key)
	{
		if (this.m_nSize == 0u)
		{
			return null;
		}
		uint hashValue = InLine.GetHashValue(key);
		uint bucket = this.GetBucket(hashValue);
		for (var_node_t node = this.m_pBuckets[bucket]; node != null; node = node.pNext)
		{
			if (node.nHash == hashValue && node.sKey == key)
			{
				return node;
			}
		}
		return null;
	}

	/// <summary>
	/// The size grows from n to 2n + 1, for example 3 to 7. Nodes are redistributed using their
	/// cached nHash, so no key is hashed again.
	/// </summary>
	private void Expand()
	{
		uint new_size = this.m_nSize * 2u + 1u;
		var_node_t[] buckets = new var_node_t[new_size];
		for (int i = 0; i < buckets.Length; i++)
		{
			buckets[i] = null;
		}
		uint nSize = this.m_nSize;
		for (uint i = 0u; i < nSize; i += 1u)
		{
			var_node_t node = this.m_pBuckets[i];
			while (node != null)
			{
				var_node_t next = node.pNext;
				uint bucket = node.nHash % new_size;
				node.pNext = buckets[bucket];
				buckets[bucket] = node;
				node = next;
			}
		}
		this.m_pBuckets = buckets;
		this.m_nSize = new_size;
	}

	private class var_node_t
	{
		public var_node_t pNext;

		public uint nHash;

		public IMars Value;

		public string sKey;
	}
}
