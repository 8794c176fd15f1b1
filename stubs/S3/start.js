// S3 stand-in: runs the npm package s3rver on 127.0.0.1 with the app's two buckets.
// Port 4568 unless S3_PORT is set; data under S3_DIR or the system temp folder.
// As S3 does, an aws-chunked body (the AWS SDK's streaming signature) is stored as its decoded data.
const S3rver = require('s3rver');
const os = require('os');
const path = require('path');
const { Readable } = require('stream');

const s3 = new S3rver({
  address: '127.0.0.1',
  port: Number(process.env.S3_PORT || 4568),
  directory: process.env.S3_DIR || path.join(os.tmpdir(), 'zalritix-s3'),
  allowMismatchedSignatures: true,
  silent: true,
  configureBuckets: [{ name: 'zalritix-us' }, { name: 'zalritix-ap' }],
});
s3.middleware.unshift(async (ctx, next) => {
  const h = ctx.req.headers;
  if (/^STREAMING-/.test(h['x-amz-content-sha256'] || '')) {
    const raw = []; for await (const c of ctx.req) raw.push(c);
    const body = Buffer.concat(raw), out = [];
    for (let at = 0; ;) {   // <hex size>[;chunk-signature=...]\r\n<data>\r\n ... 0-size chunk, trailers
      const eol = body.indexOf('\r\n', at), size = parseInt(body.toString('latin1', at, eol).split(';')[0], 16);
      if (!(size > 0)) break;
      out.push(body.subarray(eol + 2, eol + 2 + size)); at = eol + 4 + size;
    }
    const data = Buffer.concat(out), req = ctx.req;
    h['content-length'] = String(data.length);
    h['content-encoding'] = (h['content-encoding'] || '').split(',').filter(e => e.trim() && e.trim() !== 'aws-chunked').join(',');
    if (!h['content-encoding']) delete h['content-encoding'];
    ctx.req = Object.assign(Readable.from([data]), { headers: h, url: req.url, method: req.method });
  }
  await next();
});
s3.run().then(({ address, port }) => console.log(`s3rver listening on http://${address}:${port}`));
