/*
 * FIFO for several threads at once, kept as a linked list whose head is always a sentinel node, so
 * the first queued item sits in FHead.Next. Enqueue links a node after the tail by
 * compare-and-swap, and Dequeue swings FHead forward so the taken node becomes the new sentinel.
 * FTail may lag behind and is pushed forward by GetTailAndCatchUp.
 */
using System.Threading;

namespace Brivizo.DotNet
{
	public class LockFreeQueue<T> where T : class
	{
		private class Node
		{
			public T Value;
			public volatile Node Next;

			public Node()
			{
			}
		}

		private volatile Node FHead;
		private volatile Node FTail;

		public LockFreeQueue()
		{
			this.FHead = this.FTail = new Node();
		}

		private Node GetTailAndCatchUp()
		{
			Node l_Tail = FTail;
			Node l_Next = l_Tail.Next;

			while (l_Next != null)
			{
				Interlocked.CompareExchange(ref FTail, l_Next, l_Tail);
				l_Tail = FTail;
				l_Next = l_Tail.Next;
			}

			return l_Tail;
		}

		public void Enqueue(T item)
		{
			Node l_NewNode = new Node();
			l_NewNode.Value = item;
			Node l_Tail;

			// Retries when another thread linked its node onto this tail first, because the swap
			// only succeeds while tail.Next is still null.
			do
			{
				l_Tail = GetTailAndCatchUp();

				l_NewNode.Next = l_Tail.Next;
			} while (Interlocked.CompareExchange(ref l_Tail.Next, l_NewNode, null) != null);

			Interlocked.CompareExchange(ref FTail, l_NewNode, l_Tail);
		}

		public T Dequeue()
		{
			Node l_Head;
			Node l_Next;

			do
			{
				l_Head = this.FHead;
				l_Next = l_Head.Next;

				if (l_Next == null)
				{
					return default;
				}
			} while (Interlocked.CompareExchange(ref this.FHead, l_Next, l_Head) != l_Head);

			return l_Next.Value;
		}

		public T Peek()
		{
			Node l_Next = FHead.Next;
			if (l_Next == null)
			{
				return default;
			}

			return l_Next.Value;
		}

		public bool IsEmpty { get => FHead.Next == null; }
	}
}
