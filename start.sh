#!/usr/bin/env bash
# Starts the OCR web service on http://127.0.0.1:$OCR_PORT (default 8080): mod-mono-server4 on
# 127.0.0.1:9000 runs the site, Apache with mod_mono hands requests on to it. Build first.
cd "$(dirname "$0")"
export OCR_PORT=${OCR_PORT:-8080} OCR_ROOT=$PWD OCR_RUN=${OCR_RUN:-/tmp/ocr-web}
mkdir -p "$OCR_RUN"
MONO_IOMAP=all LD_LIBRARY_PATH=$PWD/OCRWebService/bin mod-mono-server4 --port 9000 --address 127.0.0.1 \
    --applications /:$PWD/OCRWebService --nonstop &
trap 'kill $!' EXIT
apache2 -f "$PWD/apache.conf" -DFOREGROUND
