/*
 * Fixed pool of preallocated image buffers of one size and pixel format, built on ObjectPool2.
 * TryGet hands out a pooled item as IBitmapData; disposing that item returns it to the pool rather
 * than freeing it, unless the pool is already disposed, in which case the item frees its own
 * buffer. Rented images must therefore be disposed to go back to the pool.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

using SysaLix.Briterio.Patterns;
using SysaLix.Imaging;

namespace DaldeZo.Core;

public sealed class ImagePool:IDisposable
{
	private readonly ObjectPool2<BitmapDataPoolItem> _objectPool;

	public int Width { get; }
	public int Height { get; }
	public PixelFormatInfo PixelFormat { get; }
	public int InitCount { get; }
	public int RentCount => _objectPool.RentCount;
	public bool IsDisposed => _objectPool.IsDisposed;

	public ImagePool(int count, int width, int height, PixelFormatInfo pixelFormat, bool allowCreateNew=false)
	{
		Width = width;
		Height = height;
		PixelFormat = pixelFormat;
		InitCount = count;
		// Each item holds a back-reference to this pool so that its Dispose can return it;
		// allowCreateNew is passed on to ObjectPool2 unchanged.
		_objectPool=new ObjectPool2<BitmapDataPoolItem>(count,_=>new BitmapDataPoolItem(width,height,pixelFormat,this),allowCreateNew);
	}

	/// <summary>
	/// Retries in a tight loop with no wait until an item is free or the token is cancelled; it
	/// returns false only on cancellation, so an uncancelled token blocks until another holder
	/// disposes its image.
	/// </summary>
	public bool TryGet(out IBitmapData bitmap, CancellationToken token)
	{
		bitmap= null;
		while (!token.IsCancellationRequested)
		{
			if (_objectPool.TryGet(out var item))
			{
				bitmap = item.Object;
				return true;
			}
			
		}
		
		return false;
	}

	private sealed class BitmapDataPoolItem:IBitmapData
	{
		private readonly ImagePool _imagePool;
		private readonly BitmapData _bitmapData;
	
		public BitmapDataPoolItem(int width, int height,PixelFormatInfo pixelFormat,ImagePool imagePool)
		{
			_imagePool = imagePool;
			_bitmapData = new BitmapData(width, height, pixelFormat, true, true);
		}
		
		public void Dispose()
		{
			// The pool's state is checked when the item is disposed, not when it was rented.
			if (_imagePool.IsDisposed)
			{
				_bitmapData.Dispose();
				return;
			}
			_imagePool.Return(this);
		}

		/// <summary>
		/// Pixel copies and the buffer properties all forward to the wrapped BitmapData.
		/// </summary>
		public void CopyPixelsTo(Rect thisRect, CopyDst target)
		{
			_bitmapData.CopyPixelsTo(thisRect, target);
		}

		public int Width => _bitmapData.Width;
		public int Height => _bitmapData.Height;
		public PixelFormatInfo PixelFormat => _bitmapData.PixelFormat;
		public bool IsDisposed { get; private set; }
		public int BytesPerPixel => _bitmapData.BytesPerPixel;

		public nint Scan0 => _bitmapData.Scan0;
		public int Stride => _bitmapData.Stride;
	}
	
	/// <summary>
	/// Called only from an item's Dispose while the pool is still alive.
	/// </summary>
	private void Return(BitmapDataPoolItem item)
	{
		_objectPool.Return(item);
	}

	public void Dispose()
	{
		_objectPool?.Dispose();
	}
}
