// S3 stand-in: runs the npm package s3rver on 127.0.0.1 with the app's two buckets.
// Port 4568 unless S3_PORT is set; data under S3_DIR or the system temp folder.
const S3rver = require('s3rver');
const os = require('os');
const path = require('path');

new S3rver({
  address: '127.0.0.1',
  port: Number(process.env.S3_PORT || 4568),
  directory: process.env.S3_DIR || path.join(os.tmpdir(), 'zalritix-s3'),
  allowMismatchedSignatures: true,
  silent: true,
  configureBuckets: [{ name: 'zalritix-us' }, { name: 'zalritix-ap' }],
}).run().then(({ address, port }) => console.log(`s3rver listening on http://${address}:${port}`));
